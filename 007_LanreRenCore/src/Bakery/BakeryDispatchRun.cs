/*
 * Plain data holder for a delivery run: scope ids, schedule, route and vehicle, state, value
 * totals, load verification stamps and its product lines.
 */
namespace LanreRen.Core.Bakery;

/// <summary>
/// One van delivery run; State follows BakeryDispatchStates (Planned → Loading → Dispatched →
/// Settled).
/// </summary>
public sealed class BakeryDispatchRun
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Number { get; set; } = string.Empty;
    public DateTimeOffset DispatchDate { get; set; }
    public string? DeliverySlot { get; set; }
    public Guid? RouteId { get; set; }
    public Guid? VehicleId { get; set; }
    /// <summary>
    /// A new run starts as Planned; the class itself checks no transition.
    /// </summary>
    public string State { get; set; } = BakeryDispatchStates.Planned;
    public decimal LoadedValue { get; set; }
    public decimal DeliveredValue { get; set; }
    public decimal ReturnedValue { get; set; }
    public DateTimeOffset? LoadVerifiedAt { get; set; }
    public Guid? LoadVerifiedByEmployeeId { get; set; }
    public DateTimeOffset? DispatchedAt { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    /// <summary>
    /// Starts as an empty list, so a new run never has null Lines.
    /// </summary>
    public List<BakeryDispatchLine> Lines { get; set; } = new();
}
