/*
 * Drives a wholesale fulfillment order through its states. A table lists the allowed moves, and
 * each move into a stage runs a validator for that stage. Quantities cascade from ordered to
 * reserved, picked, packed, issued and delivered. Each validator fills in a zero quantity from the
 * previous stage and rejects any quantity that is larger than the previous stage's. The order's
 * state changes only when its validator succeeds. ValidateAvailableStock is a separate check that
 * Transition never calls.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Commerce;

public static class WholesaleFulfillmentRules
{
    /// <summary>
    /// Keys are matched case-insensitively. Closed and Cancelled have no onward moves, and
    /// cancelling is possible only up to Packed.
    /// </summary>
    private static readonly Dictionary<string, string[]> Transitions = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Draft"] = new[] { "Reserved", "Cancelled" },
        ["Reserved"] = new[] { "Picking", "Cancelled" },
        ["Picking"] = new[] { "Packed", "Cancelled" },
        ["Packed"] = new[] { "Issued", "Cancelled" },
        ["Issued"] = new[] { "Loaded" },
        ["Loaded"] = new[] { "Delivered", "PartialDelivered" },
        ["Delivered"] = new[] { "Closed" },
        ["PartialDelivered"] = new[] { "Closed" },
        ["Closed"] = Array.Empty<string>(),
        ["Cancelled"] = Array.Empty<string>()
    };

    public static Result Transition(WholesaleFulfillmentOrder order, string toState)
    {
        // A current state that is missing from the table has no allowed moves, so every transition
        // from it fails as a conflict.
        if (!Transitions.TryGetValue(order.State, out var allowed) || !allowed.Contains(toState, StringComparer.OrdinalIgnoreCase))
            return Result.Fail("CONFLICT", $"Cannot move fulfillment from {order.State} to {toState}.");
        // An order with no lines can only be cancelled.
        if (order.Lines.Count == 0 && !string.Equals(toState, "Cancelled", StringComparison.OrdinalIgnoreCase))
            return Result.Fail("VALIDATION", "Fulfillment requires at least one line.");

        // The switch is case-sensitive, unlike the transition table, so the target is first
        // mapped to the casing used in the table.
        toState = allowed.First(s => string.Equals(s, toState, StringComparison.OrdinalIgnoreCase));
        // Moves to Loaded, Closed or Cancelled have no validator and succeed here.
        var validate = toState switch
        {
            "Reserved" => ValidateReserve(order),
            "Picking" => ValidatePick(order),
            "Packed" => ValidatePack(order),
            "Issued" => ValidateIssue(order),
            "Delivered" or "PartialDelivered" => ValidateDeliver(order, toState),
            _ => Result.Ok()
        };
        // A validator may already have filled in defaults on earlier lines before it fails on a
        // later line, and those changes remain on the lines.
        if (!validate.IsSuccess) return validate;

        order.State = toState;
        order.UpdatedAt = DateTimeOffset.UtcNow;
        return Result.Ok();
    }

    public static Result ValidateReserve(WholesaleFulfillmentOrder order)
    {
        foreach (var line in order.Lines)
        {
            if (line.OrderedQuantity <= 0m)
                return Result.Fail("VALIDATION", "Ordered quantity must be greater than zero.");
            // A zero or negative reserved quantity takes the ordered quantity; for example ordered
            // 10 with reserved 0 becomes reserved 10.
            if (line.ReservedQuantity <= 0m) line.ReservedQuantity = line.OrderedQuantity;
            // The 0.0001 tolerance absorbs rounding noise in the comparison; the same margin is
            // used at every stage.
            if (line.ReservedQuantity > line.OrderedQuantity + 0.0001m)
                return Result.Fail("VALIDATION", "Reserved quantity cannot exceed ordered quantity.");
        }
        return Result.Ok();
    }

    public static Result ValidatePick(WholesaleFulfillmentOrder order)
    {
        foreach (var line in order.Lines)
        {
            // The same defaulting pattern is used for picking: an unset pick means the full
            // reserved quantity was picked.
            if (line.PickedQuantity <= 0m) line.PickedQuantity = line.ReservedQuantity;
            if (line.PickedQuantity > line.ReservedQuantity + 0.0001m)
                return Result.Fail("VALIDATION", "Picked quantity cannot exceed reserved quantity.");
        }
        return Result.Ok();
    }

    public static Result ValidatePack(WholesaleFulfillmentOrder order)
    {
        foreach (var line in order.Lines)
        {
            if (line.PackedQuantity <= 0m) line.PackedQuantity = line.PickedQuantity;
            if (line.PackedQuantity > line.PickedQuantity + 0.0001m)
                return Result.Fail("VALIDATION", "Packed quantity cannot exceed picked quantity.");
        }
        return Result.Ok();
    }

    public static Result ValidateIssue(WholesaleFulfillmentOrder order)
    {
        foreach (var line in order.Lines)
        {
            if (line.IssuedQuantity <= 0m) line.IssuedQuantity = line.PackedQuantity;
            if (line.IssuedQuantity > line.PackedQuantity + 0.0001m)
                return Result.Fail("VALIDATION", "Issued quantity cannot exceed packed quantity.");
        }
        return Result.Ok();
    }

    public static Result ValidateDeliver(WholesaleFulfillmentOrder order, string toState)
    {
        var isShort = false;
        foreach (var line in order.Lines)
        {
            // Negatives are rejected before defaulting, because otherwise the next line would
            // silently replace them with the issued quantity.
            if (line.DeliveredQuantity < 0m)
                return Result.Fail("VALIDATION", "Delivered quantity cannot be negative.");
            // A zero delivered quantity means full delivery, so a line cannot be recorded as
            // delivering nothing.
            if (line.DeliveredQuantity <= 0m) line.DeliveredQuantity = line.IssuedQuantity;
            if (line.DeliveredQuantity > line.IssuedQuantity + 0.0001m)
                return Result.Fail("VALIDATION", "Delivered quantity cannot exceed issued quantity.");
            // Example: issued 10 and delivered 7 marks the order short, which "Delivered" rejects
            // and "PartialDelivered" accepts. PartialDelivered is also accepted when no line is
            // short.
            if (line.DeliveredQuantity + 0.0001m < line.IssuedQuantity) isShort = true;
        }

        if (string.Equals(toState, "Delivered", StringComparison.OrdinalIgnoreCase) && isShort)
            return Result.Fail("VALIDATION", "Use PartialDelivered when any line is short.");
        return Result.Ok();
    }

    public static Result ValidateAvailableStock(decimal available, decimal reserveQty)
    {
        if (reserveQty <= 0m) return Result.Fail("VALIDATION", "Reserve quantity must be greater than zero.");
        // With the tolerance, available 4.99995 still covers a reservation of 5.
        if (available + 0.0001m < reserveQty) return Result.Fail("CONFLICT", "Insufficient available stock for wholesale reservation.");
        return Result.Ok();
    }
}
