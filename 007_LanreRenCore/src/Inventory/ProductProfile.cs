/*
 * Normalize tidies a product in place and then hands it to Validate. Validate requires a name and
 * non-negative prices, and passes the active window to ActivityWindow.Validate. Each method
 * returns the first failure it finds.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Masters;

namespace LanreRen.Core.Inventory;

public static class ProductProfile
{
    public static Result Normalize(Product product)
    {
        // The match is exact text after case folding: "INACTIVE" stays Inactive, while " Inactive"
        // with a leading space becomes Active.
        product.Status = string.Equals(product.Status, "Inactive", StringComparison.OrdinalIgnoreCase) ? "Inactive" : "Active";
        product.LocalName = string.IsNullOrWhiteSpace(product.LocalName) ? null : product.LocalName.Trim();
        product.Segment = string.IsNullOrWhiteSpace(product.Segment) ? null : product.Segment.Trim();
        // The property pattern is false for null, so a missing lead time passes.
        if (product.LeadTimeDays is < 0) return Result.Fail("VALIDATION", "Lead time cannot be negative.");
        if (string.IsNullOrWhiteSpace(product.UnitOfMeasure)) product.UnitOfMeasure = "EA";
        return Validate(product);
    }

    public static Result Validate(Product product)
    {
        if (string.IsNullOrWhiteSpace(product.Name))
            return Result.Fail("VALIDATION", "Product name is required.");
        if (product.SalePrice < 0 || product.Cost < 0)
            return Result.Fail("VALIDATION", "Sale price and cost cannot be negative.");
        return ActivityWindow.Validate(product.ActiveFrom, product.ActiveTo);
    }
}
