using LanreRen.BuildingBlocks;
namespace LanreRen.Core.Commerce;

public static class WholesaleDiscountRules
{
    public static Result Validate(decimal baseAmount, decimal discountPercent, decimal discountAmount, bool canOverride, decimal maxPercentWithoutOverride = 15m)
    {
        if (baseAmount < 0 || discountPercent < 0 || discountAmount < 0)
            return Result.Fail("VALIDATION", "Discount values cannot be negative.");

        // An explicit amount wins over the percent. Example: base 200 at 12.5% gives 25.0000.
        var effectiveAmount = discountAmount > 0
            ? discountAmount
            : decimal.Round(baseAmount * discountPercent / 100m, 4, MidpointRounding.AwayFromZero);

        if (effectiveAmount > baseAmount + 0.01m)
            return Result.Fail("VALIDATION", "Discount cannot exceed line amount.");

        // The ceiling checks only the percent, so a large fixed discountAmount with a low percent
        // is not held to it.
        if (discountPercent > maxPercentWithoutOverride && !canOverride)
            return Result.Fail("FORBIDDEN", $"Discount {discountPercent:0.##}% exceeds authorized ceiling {maxPercentWithoutOverride:0.##}%.");

        return Result.Ok();
    }
}
