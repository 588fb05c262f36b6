namespace LanreRen.Core.Bakery;

/// <summary>
/// Recorded waste of one product; Value is the quantity at cost.
/// </summary>
public sealed class BakeryWasteEntry
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Number { get; set; } = string.Empty;
    public DateTimeOffset OccurredAt { get; set; }
    public string WasteKind { get; set; } = "Production";
    public Guid ProductId { get; set; }
    public decimal Quantity { get; set; }
    public decimal Value { get; set; }
    public string? Reason { get; set; }
    public Guid? ProductionOrderId { get; set; }
    public string? ShiftCode { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
}
