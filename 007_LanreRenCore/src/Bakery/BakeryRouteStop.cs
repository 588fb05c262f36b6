namespace LanreRen.Core.Bakery;

/// <summary>
/// One customer stop on a route, visited in Sequence order.
/// </summary>
public sealed class BakeryRouteStop
{
    public Guid Id { get; set; }
    public Guid RouteId { get; set; }
    public Guid PartyId { get; set; }
    public int Sequence { get; set; }
    public string? DeliverySlot { get; set; }
}
