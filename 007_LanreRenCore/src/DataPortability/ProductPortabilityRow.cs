/*
 * Holds one product as flat settable values for export and import; its unit of measure is kept as
 * plain text.
 */
namespace LanreRen.Core.DataPortability;

/// <summary>Product export/import row.</summary>
public sealed class ProductPortabilityRow
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string LocalName { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public string UnitOfMeasure { get; set; } = string.Empty;
    /// <summary>
    /// Sale price and cost both start at zero until set.
    /// </summary>
    public decimal SalePrice { get; set; }
    public decimal Cost { get; set; }
    public string Status { get; set; } = "Active";
}
