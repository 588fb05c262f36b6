/*
 * Converts a quantity between two units for one product, using that product's rows in the
 * conversion table. It multiplies by a direct from-to factor if there is one; otherwise it divides
 * by the factor of the reverse row. Results are rounded to 4 places.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Inventory;

namespace LanreRen.Core.Bakery;

public static class UnitConversionRules
{
    public static Result<decimal> Convert(decimal quantity, string fromUnit, string toUnit, Guid productId, IReadOnlyList<ProductUnitConversion> matrix)
    {
        // Zero, or the same unit ignoring case, comes back unchanged without any lookup.
        if (quantity == 0m || string.Equals(fromUnit, toUnit, StringComparison.OrdinalIgnoreCase))
        {
            return Result.Ok(quantity);
        }

        // The first matching row wins, and a factor that is not positive is skipped in favour of
        // the reverse lookup.
        var forward = matrix.FirstOrDefault(m => m.ProductId == productId
            && string.Equals(m.FromUnit, fromUnit, StringComparison.OrdinalIgnoreCase)
            && string.Equals(m.ToUnit, toUnit, StringComparison.OrdinalIgnoreCase));
        if (forward is not null && forward.Factor > 0m)
        {
            return Result.Ok(decimal.Round(quantity * forward.Factor, 4, MidpointRounding.AwayFromZero));
        }

        var inverse = matrix.FirstOrDefault(m => m.ProductId == productId
            && string.Equals(m.FromUnit, toUnit, StringComparison.OrdinalIgnoreCase)
            && string.Equals(m.ToUnit, fromUnit, StringComparison.OrdinalIgnoreCase));
        if (inverse is not null && inverse.Factor > 0m)
        {
            // Example: with a kg to g row of 1000, converting 2500 g to kg gives 2.5.
            return Result.Ok(decimal.Round(quantity / inverse.Factor, 4, MidpointRounding.AwayFromZero));
        }

        // Fails with VALIDATION when neither direction has a usable factor.
        return Result.Fail<decimal>("VALIDATION", $"No conversion from {fromUnit} to {toUnit} for product {productId}.");
    }
}
