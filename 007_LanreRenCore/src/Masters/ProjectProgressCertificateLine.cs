namespace LanreRen.Core.Masters;

/// <summary>One bill-of-quantities item certified on a progress certificate.</summary>
public sealed class ProjectProgressCertificateLine
{
    public Guid Id { get; set; }
    public Guid CertificateId { get; set; }
    public Guid WbsNodeId { get; set; }
    public string WbsCode { get; set; } = string.Empty;
    public string SortCode { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string? UnitOfMeasure { get; set; }
    public decimal ContractQty { get; set; }
    public decimal PreviousQty { get; set; }
    public decimal ThisPeriodQty { get; set; }
    public decimal CumulativeQty { get; set; }
    public decimal UnitRate { get; set; }
    public decimal Amount { get; set; }
    public decimal CumulativeAmount { get; set; }
    public decimal ProgressPercent { get; set; }
}
