/*
 * Validates a wholesale line discount against the line amount and a percent ceiling that only an
 * override may pass. A fixed amount takes precedence over the percent when both are given.
 */
using LanreRen.BuildingBlocks;
namespace LanreRen.Core.Commerce;

public static class WholesaleDiscountRules
{
    public static Result Validate(decimal baseAmount, decimal discountPercent, decimal discountAmount, bool canOverride, decimal maxPercentWithoutOverride = 15m)
    {
        if (baseAmount < 0 || discountPercent < 0 || discountAmount < 0)
            return Result.Fail("VALIDATION", "Discount values cannot be negative.");

        // The fixed amount wins whenever it is positive; otherwise the percent is applied and
        // rounded to four places, so a base of 200 at 10% gives 20.
        var effectiveAmount = discountAmount > 0
            ? discountAmount
            : decimal.Round(baseAmount * discountPercent / 100m, 4, MidpointRounding.AwayFromZero);

        // A cent of tolerance lets a discount equal to the full amount pass despite rounding.
        if (effectiveAmount > baseAmount + 0.01m)
            return Result.Fail("VALIDATION", "Discount cannot exceed line amount.");

        // The ceiling checks the percent and also the share of the base taken by a fixed discountAmount.
        var effectivePercent = discountAmount > 0 && baseAmount > 0
            ? Math.Max(discountPercent, discountAmount * 100m / baseAmount)
            : discountPercent;
        // With the default ceiling of 15, a base of 100 with a fixed discount of 20 gives 20% and
        // fails unless canOverride is set.
        if (effectivePercent > maxPercentWithoutOverride && !canOverride)
            return Result.Fail("FORBIDDEN", $"Discount {effectivePercent:0.##}% exceeds authorized ceiling {maxPercentWithoutOverride:0.##}%.");

        return Result.Ok();
    }
}
