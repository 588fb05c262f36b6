/*
 * Converts a quantity between two units using a product's conversion rows. Unit names are matched
 * after trimming and upper-casing, so " kg" and "KG" count as the same unit.
 */
namespace LanreRen.Core.Inventory;

/// <summary>Pure unit conversion math. Lookup order:
/// identity → exact from→to row → inverse to→from row.</summary>
public static class InventoryUnitConversionRules
{
    public static decimal Convert(
        decimal quantity,
        string fromUnit,
        string toUnit,
        IReadOnlyList<ProductUnitConversion> matrix)
    {
        var from = Normalize(fromUnit);
        var to = Normalize(toUnit);

        if (from == to)
            return quantity;

        // Reached only when exactly one side is blank, because two blank units both normalize to
        // empty and return at the identity check.
        if (string.IsNullOrEmpty(from) || string.IsNullOrEmpty(to))
            throw new InvalidOperationException("From and to units are required.");

        var exact = matrix.FirstOrDefault(c => Normalize(c.FromUnit) == from && Normalize(c.ToUnit) == to);
        // Rows with a zero or negative factor are skipped, so the inverse lookup is tried next.
        if (exact is not null && exact.Factor > 0)
            return quantity * exact.Factor;

        var inverse = matrix.FirstOrDefault(c => Normalize(c.FromUnit) == to && Normalize(c.ToUnit) == from);
        // Example: a BOX→EA row with factor 12 converts 24 EA to BOX as 24 / 12 = 2.
        if (inverse is not null && inverse.Factor > 0)
            return quantity / inverse.Factor;

        throw new InvalidOperationException($"No conversion path from '{fromUnit}' to '{toUnit}'.");
    }

    private static string Normalize(string unit)
        => string.IsNullOrWhiteSpace(unit) ? string.Empty : unit.Trim().ToUpperInvariant();
}
