/*
 * Case-insensitive substring search across a product's text fields. Filter applies Matches lazily
 * as the result is enumerated.
 */
namespace LanreRen.Core.Inventory;

public static class ProductSearch
{
    public static bool Matches(Product product, string? query)
    {
        // A null, empty or whitespace query matches every product.
        if (string.IsNullOrWhiteSpace(query)) return true;
        // Surrounding spaces are dropped, so " bread " matches a Name of "Brown Bread".
        var needle = query.Trim();
        return Contains(product.Code, needle)
            || Contains(product.Name, needle)
            || Contains(product.LocalName, needle)
            || Contains(product.Description, needle)
            || Contains(product.Barcode, needle)
            || Contains(product.ItemGroup, needle)
            || Contains(product.Segment, needle)
            || Contains(product.Type, needle)
            || Contains(product.UnitOfMeasure, needle)
            || Contains(product.Status, needle);
    }

    public static IEnumerable<Product> Filter(IEnumerable<Product> products, string? query)
        => products.Where(p => Matches(p, query));

    /// <summary>
    /// Null or whitespace fields never match.
    /// </summary>
    private static bool Contains(string? value, string needle)
        => !string.IsNullOrWhiteSpace(value) && value.Contains(needle, StringComparison.OrdinalIgnoreCase);
}
