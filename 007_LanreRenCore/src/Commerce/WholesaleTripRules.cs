/*
 * Runs wholesale delivery trips through a fixed state table and records proof of delivery for each
 * stop. Transition checks the table, then the vehicle, driver and stops before Planned or Loading,
 * and stop quantities before Settling or Closed. CapturePod writes one stop's quantities and
 * derives its status; ValidateSettlement re-checks those quantities across all stops.
 */
using LanreRen.BuildingBlocks;
namespace LanreRen.Core.Commerce;

public static class WholesaleTripRules
{
    /// <summary>
    /// Keys ignore case. Closed and Cancelled have empty lists, so trips in those states cannot
    /// move.
    /// </summary>
    private static readonly Dictionary<string, string[]> Transitions = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Draft"] = ["Planned", "Cancelled"],
        ["Planned"] = ["Loading", "Cancelled"],
        ["Loading"] = ["Dispatched"],
        ["Dispatched"] = ["Delivering"],
        ["Delivering"] = ["Settling"],
        ["Settling"] = ["Closed"],
        ["Closed"] = [],
        ["Cancelled"] = [],
    };

    public static Result Transition(WholesaleTrip trip, string toState)
    {
        // A trip whose current state is not in the table cannot move at all.
        if (!Transitions.TryGetValue(trip.State, out var allowed) || !allowed.Contains(toState, StringComparer.OrdinalIgnoreCase))
            return Result.Fail("CONFLICT", $"Cannot move trip from {trip.State} to {toState}.");

        // The target takes the casing used in the table, so these exact-case checks also run for
        // "planned" and the state is stored as the table writes it.
        toState = allowed.First(s => string.Equals(s, toState, StringComparison.OrdinalIgnoreCase));
        if (toState is "Planned" or "Loading")
        {
            // Both Planned and Loading need a vehicle, a driver and at least one stop, so a trip
            // cannot be planned without them.
            if (string.IsNullOrWhiteSpace(trip.VehicleCode) || string.IsNullOrWhiteSpace(trip.DriverName))
                return Result.Fail("VALIDATION", "Vehicle and driver are required before loading.");
            if (trip.Stops.Count == 0)
                return Result.Fail("VALIDATION", "Trip requires at least one customer stop.");
        }

        if (toState is "Settling" or "Closed")
        {
            var settlement = ValidateSettlement(trip);
            if (!settlement.IsSuccess)
                return settlement;
        }

        if (string.Equals(toState, "Closed", StringComparison.OrdinalIgnoreCase))
            trip.ClosedAt = DateTimeOffset.UtcNow;

        trip.State = toState;
        return Result.Ok();
    }

    /// <summary>
    /// A tolerance of 0.0001 absorbs decimal noise, so quantities summing to exactly the loaded
    /// amount pass.
    /// </summary>
    public static Result CapturePod(WholesaleTripStop stop, decimal delivered, decimal returned, decimal rejected)
    {
        if (delivered < 0 || returned < 0 || rejected < 0)
            return Result.Fail("VALIDATION", "Trip quantities must be non-negative.");
        if (delivered + returned + rejected > stop.LoadedQuantity + 0.0001m)
            return Result.Fail("VALIDATION", "Delivered + returned + rejected cannot exceed loaded quantity.");

        stop.DeliveredQuantity = delivered;
        stop.ReturnedQuantity = returned;
        stop.RejectedQuantity = rejected;
        stop.PodCaptured = true;
        // Rejection outranks everything else. With 10 loaded, delivering 8 gives Partial,
        // delivering 10 gives Delivered, and any rejected quantity gives Rejected.
        stop.Status = rejected > 0 ? "Rejected"
            : returned > 0 || delivered + 0.0001m < stop.LoadedQuantity ? "Partial"
            : "Delivered";
        return Result.Ok();
    }

    public static Result ValidateSettlement(WholesaleTrip trip)
    {
        // A trip with no stops passes. Each stop is checked with the same tolerance as CapturePod,
        // which catches quantities written without going through it.
        foreach (var stop in trip.Stops)
        {
            if (stop.DeliveredQuantity + stop.ReturnedQuantity + stop.RejectedQuantity > stop.LoadedQuantity + 0.0001m)
                return Result.Fail("VALIDATION", "Stop settlement exceeds loaded quantity.");
        }

        return Result.Ok();
    }
}
