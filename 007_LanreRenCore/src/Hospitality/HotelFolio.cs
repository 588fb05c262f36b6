namespace LanreRen.Core.Hospitality;

/// <summary>
/// Guest account; the amounts are derived from the lines by HotelOps.ApplyFolioTotals.
/// </summary>
public sealed class HotelFolio
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string State { get; set; } = HotelFolioStates.Open;
    public decimal GrossAmount { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal TotalAmount { get; set; }
    public decimal PaidAmount { get; set; }
    public decimal BalanceAmount { get; set; }
    public List<HotelFolioLine> Lines { get; set; } = new();
}
