/*
 * Records a supplier's confirmation on a purchase order.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Commercial;

/// <summary>Supplier response on purchase orders (confirmation path).</summary>
public static class SupplierOrderRules
{
    public const string Confirmed = "Confirmed";
    public const string Rejected = "Rejected";

    public static Result Confirm(CommercialOrder order)
    {
        if (!string.Equals(order.Direction, "Purchase", StringComparison.OrdinalIgnoreCase))
            return Result.Fail("VALIDATION", "Only purchase orders can be confirmed by a supplier.");
        // Every state other than Draft, Cancelled or Rejected is accepted, so an order that is
        // already confirmed can be confirmed again.
        if (order.State is "Draft" or "Cancelled" or Rejected)
            return Result.Fail("CONFLICT", "Order is not open for supplier confirmation.");

        order.SupplierStatus = Confirmed;
        return Result.Ok();
    }
}
