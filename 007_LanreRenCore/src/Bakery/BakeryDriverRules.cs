/*
 * Applies the driver's checks to a dispatch run and changes the passed run and line objects
 * directly. VerifyLoad records the counted quantity for each line it is given and moves a Planned
 * run to Loading. DeliverLine records what one line delivered and brought back. Lines that
 * VerifyLoad handled before it hits an over-count keep their new values.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Bakery;

public static class BakeryDriverRules
{
    public static Result VerifyLoad(
        BakeryDispatchRun run,
        IReadOnlyList<(Guid LineId, decimal VerifiedQuantity)> verifications,
        DateTimeOffset now,
        Guid? employeeId)
    {
        if (run.State is "Settled" or "Cancelled")
        {
            return Result.Fail("CONFLICT", "Dispatch run is closed.");
        }

        // ToDictionary throws on a repeated LineId. Ids that match no run line are ignored, and
        // run lines with no entry are left as they are.
        var map = verifications.ToDictionary(v => v.LineId, v => v.VerifiedQuantity);
        foreach (var line in run.Lines)
        {
            if (!map.TryGetValue(line.Id, out var verified))
            {
                continue;
            }

            // The 0.0001 margin absorbs decimal noise; loaded 10 accepts up to 10.0001.
            if (verified > line.LoadedQuantity + 0.0001m)
            {
                return Result.Fail("VALIDATION", "Verified quantity cannot exceed loaded quantity.");
            }

            line.VerifiedQuantity = verified;
            line.VerifiedAt = now;
            // Loaded 10: a verified 9.9999 counts as Verified, while 9 is Short.
            line.Status = verified >= line.LoadedQuantity - 0.0001m ? "Verified" : "Short";
        }

        run.LoadVerifiedAt = now;
        run.LoadVerifiedByEmployeeId = employeeId;
        // The verification stamp is written in every open state, but only Planned moves forward.
        if (run.State == "Planned")
        {
            run.State = "Loading";
        }

        return Result.Ok();
    }

    public static Result DeliverLine(
        BakeryDispatchLine line,
        decimal deliveredQuantity,
        decimal returnedQuantity,
        DateTimeOffset now)
    {
        if (deliveredQuantity < 0 || returnedQuantity < 0)
        {
            return Result.Fail("VALIDATION", "Quantities must be non-negative.");
        }

        if (deliveredQuantity + returnedQuantity > line.LoadedQuantity + 0.0001m)
        {
            return Result.Fail("VALIDATION", "Delivered + returned cannot exceed loaded quantity.");
        }

        line.DeliveredQuantity = deliveredQuantity;
        line.ReturnedQuantity = returnedQuantity;
        line.DeliveredAt = now;
        // Any return above zero marks PartialReturn, even when nothing was delivered.
        line.Status = returnedQuantity > 0 ? "PartialReturn" : "Delivered";
        return Result.Ok();
    }
}
