namespace LanreRen.Core.Bakery;

/// <summary>
/// Quality check of a product at a production stage; any Result other than Pass counts as a
/// failed check.
/// </summary>
public sealed class BakeryQualityCheck
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Number { get; set; } = string.Empty;
    public DateTimeOffset CheckedAt { get; set; }
    public string Stage { get; set; } = string.Empty;
    public Guid? ProductId { get; set; }
    public Guid? ProductionOrderId { get; set; }
    public decimal? WeightGrams { get; set; }
    public string Result { get; set; } = "Pass";
    public string? Notes { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
}
