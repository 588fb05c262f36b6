namespace LanreRen.Core.Bakery;

/// <summary>
/// One product on a dispatch run: ordered, loaded, verified at loading, then delivered or
/// returned.
/// </summary>
public sealed class BakeryDispatchLine
{
    public Guid Id { get; set; }
    public Guid DispatchRunId { get; set; }
    public Guid? OrderId { get; set; }
    public Guid? PartyId { get; set; }
    public Guid ProductId { get; set; }
    public decimal OrderedQuantity { get; set; }
    public decimal LoadedQuantity { get; set; }
    public decimal VerifiedQuantity { get; set; }
    public decimal DeliveredQuantity { get; set; }
    public decimal ReturnedQuantity { get; set; }
    public string? BatchCode { get; set; }
    public string Status { get; set; } = "Pending";
    public DateTimeOffset? VerifiedAt { get; set; }
    public DateTimeOffset? DeliveredAt { get; set; }
}
