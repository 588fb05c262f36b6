using LanreRen.Core.Activity;

namespace LanreRen.Core.Inventory;

/// <summary>Promise of on-hand quantity for a product at a warehouse.
/// Reservations are advisory holds that reduce AvailableToPromise.</summary>
public sealed class StockReservation : IOperatingActivityScoped
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }

    /// <summary>
    /// One reservation holds one product in one warehouse; availability sums per that exact pair.
    /// </summary>
    public Guid ProductId { get; set; }
    public Guid WarehouseId { get; set; }
    /// <summary>
    /// The summing shown applies no sign check, so a negative quantity would raise availability.
    /// </summary>
    public decimal Quantity { get; set; }

    /// <summary>Active | Released</summary>
    public string State { get; set; } = StockAvailabilityRules.ReservationActive;

    public string? Reference { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? ReleasedAt { get; set; }

}
