/*
 * Checks price list normalization, which canonicalizes kind, status and currency on every input
 * and then validates the code and the item rows, and the rate lookup by product.
 */
using LanreRen.Core.Masters;

namespace LanreRen.Tests.Core;

public class PriceListRulesTests
{
    [Theory]
    [InlineData("PL1", 5, false, true, true)]
    [InlineData("PL1", 5, true, true, false)]
    [InlineData("PL1", -1, false, true, false)]
    [InlineData("PL1", 5, false, false, false)]
    [InlineData("  ", 5, false, true, false)]
    public void Normalize_needs_a_code_and_one_non_negative_rate_per_product(
        string code, double secondRate, bool sameProduct, bool hasProduct, bool ok)
    {
        var bread = Guid.NewGuid();
        // Kind buying, the empty status and " egp" come back as Buying, Active and EGP even on
        // failing rows. The second item fails when it repeats bread, has a negative rate or has an
        // empty product id.
        var list = new PriceList
        {
            Code = code, Name = " Retail ", Kind = "buying", Status = "", Currency = " egp",
            Items =
            [
                new() { ProductId = bread, Rate = 10m },
                new() { ProductId = sameProduct ? bread : hasProduct ? Guid.NewGuid() : Guid.Empty, Rate = (decimal)secondRate },
            ],
        };

        var result = PriceListRules.Normalize(list);

        Assert.Equal(ok, result.IsSuccess);
        if (!ok) Assert.Equal("VALIDATION", result.Error!.Value.Code);
        Assert.Equal(("Buying", "Active", "EGP"), (list.Kind, list.Status, list.Currency));
        // RateFor gives 10 for bread even when a second bread row at 5 exists, and null for an
        // unknown product.
        Assert.Equal(10m, PriceListRules.RateFor(list, bread));
        Assert.Null(PriceListRules.RateFor(list, Guid.NewGuid()));
    }
}
