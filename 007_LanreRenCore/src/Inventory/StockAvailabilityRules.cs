/*
 * Computes how much stock can still be promised: active reservations for one product at one
 * warehouse are summed and subtracted from on-hand.
 */
namespace LanreRen.Core.Inventory;

/// <summary>
/// Inventory advisory promise maths. Pure — no DI/DB.
/// </summary>
public static class StockAvailabilityRules
{
    public const string ReservationActive = "Active";
    public const string ReservationReleased = "Released";

    public static decimal SumActiveReservations(
        IEnumerable<StockReservation> reservations,
        Guid productId,
        Guid warehouseId)
    {
        return reservations
            .Where(r => r.State == ReservationActive
                        && r.ProductId == productId
                        && r.WarehouseId == warehouseId)
            .Sum(r => r.Quantity);
    }

    /// <summary>
    /// Example: 10 on hand with 12 reserved gives -2, since the result is not clamped.
    /// </summary>
    public static decimal AvailableToPromise(decimal onHand, decimal reserved)
        => onHand - reserved;
}
