/*
 * Checks quantity conversion between units, with unit names matched after trimming and ignoring
 * case, and with no path through a middle unit.
 */
using LanreRen.Core.Inventory;

namespace LanreRen.Tests.Core;

public class UnitConversionTests
{
    [Theory]
    [InlineData(5, " ea", "EA", 5.0)]
    [InlineData(2, "box", "EA", 24.0)]
    [InlineData(24, "EA", "BOX", 2.0)]
    [InlineData(18, "EA", "PACK", 3.0)]
    [InlineData(1, "BOX", "PACK", null)]
    public void Convert_uses_identity_then_a_direct_row_then_an_inverse_row_and_never_chains(
        double quantity, string from, string to, double? expected)
    {
        // Traced: 2 BOX × 12 = 24 EA, and 24 EA ÷ 12 via the inverse = 2 BOX. EA→PACK has factor
        // 0, so 18 EA ÷ 6 via the PACK→EA inverse = 3. BOX→PACK has no row in either direction and
        // throws.
        ProductUnitConversion[] matrix =
        [
            new() { FromUnit = "BOX", ToUnit = "EA", Factor = 12m },
            new() { FromUnit = "EA", ToUnit = "PACK", Factor = 0m },
            new() { FromUnit = "PACK", ToUnit = "EA", Factor = 6m },
        ];

        if (expected is null)
            Assert.Throws<InvalidOperationException>(() => InventoryUnitConversionRules.Convert((decimal)quantity, from, to, matrix));
        else
            Assert.Equal((decimal)expected.Value, InventoryUnitConversionRules.Convert((decimal)quantity, from, to, matrix));
    }
}
