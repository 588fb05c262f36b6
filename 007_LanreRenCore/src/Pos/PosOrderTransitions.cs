/*
 * Guards POS order state changes with a fixed map of allowed next states; Move changes order.State
 * only when the map allows the move.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Pos;

public static class PosOrderTransitions
{
    private static readonly Dictionary<string, string[]> Map = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Draft"] = ["Confirmed", "Cancelled"],
        ["Confirmed"] = ["SentToKitchen", "PaymentPending", "Cancelled"],
        ["SentToKitchen"] = ["Preparing", "Cancelled"],
        ["Preparing"] = ["Ready", "Cancelled"],
        ["Ready"] = ["Served", "PaymentPending"],
        ["Served"] = ["PaymentPending"],
        ["PaymentPending"] = ["Paid", "Cancelled"],
        ["Paid"] = ["Refunded"],
        ["Cancelled"] = [],
        ["Refunded"] = []
    };

    public static Result Move(PosOrder order, string toState)
    {
        // States match case-insensitively. An unknown current state always fails, and so do
        // Cancelled and Refunded, which allow no next state. The new state is stored as passed,
        // with its casing.
        if (!Map.TryGetValue(order.State, out var allowed) || !allowed.Contains(toState, StringComparer.OrdinalIgnoreCase))
            return Result.Fail("CONFLICT", $"Cannot move POS order from {order.State} to {toState}.");
        order.State = toState;
        return Result.Ok();
    }
}
