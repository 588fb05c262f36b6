using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Masters;

public static class PriceListRules
{
    /// <summary>
    /// Cleans the row in place: Kind folds to Selling unless it is Buying, status to Active unless
    /// it is Inactive, and the currency falls back to the default.
    /// </summary>
    public static Result Normalize(PriceList row)
    {
        row.Code = (row.Code ?? string.Empty).Trim();
        row.Name = (row.Name ?? string.Empty).Trim();
        row.Currency = CurrencyCatalog.OrDefault(row.Currency ?? string.Empty);
        row.Kind = string.Equals(row.Kind?.Trim(), "Buying", StringComparison.OrdinalIgnoreCase) ? "Buying" : "Selling";
        row.Status = string.Equals(row.Status?.Trim(), "Inactive", StringComparison.OrdinalIgnoreCase) ? "Inactive" : "Active";
        if (string.IsNullOrWhiteSpace(row.Code) || string.IsNullOrWhiteSpace(row.Name))
            return Result.Fail("VALIDATION", "رمز واسم قائمة الأسعار مطلوبان.");
        if (row.Items.Any(i => i.ProductId == Guid.Empty))
            return Result.Fail("VALIDATION", "كل بند في قائمة الأسعار يحتاج صنفاً.");
        if (row.Items.Any(i => i.Rate < 0))
            return Result.Fail("VALIDATION", "سعر البند لا يمكن أن يكون سالباً.");
        if (row.Items.GroupBy(i => i.ProductId).Any(g => g.Count() > 1))
            return Result.Fail("VALIDATION", "الصنف مكرر في قائمة الأسعار.");
        return Result.Ok();
    }

    /// <summary>The list's rate for the product, or null when the product is not on the list.</summary>
    public static decimal? RateFor(PriceList list, Guid? productId)
        => productId is { } id ? list.Items.FirstOrDefault(i => i.ProductId == id)?.Rate : null;
}
