/*
 * Validates an optional active window. It fails with VALIDATION only when both ends are set and
 * the end falls before the start.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Masters;

public static class ActivityWindow
{
    public static Result Validate(DateTimeOffset? from, DateTimeOffset? to)
    {
        // The comparison is strict, so equal instants pass, and a missing end leaves the window
        // open.
        if (from.HasValue && to.HasValue && to.Value < from.Value)
        {
            return Result.Fail("VALIDATION", "Active to cannot precede active from.");
        }

        return Result.Ok();
    }
}
