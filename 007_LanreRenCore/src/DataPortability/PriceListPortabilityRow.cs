/*
 * Holds one price-list header as flat settable values for export and import; new rows start Active
 * and not marked default.
 */
namespace LanreRen.Core.DataPortability;

/// <summary>Price-list header export/import row.</summary>
public sealed class PriceListPortabilityRow
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Currency { get; set; } = string.Empty;
    public string Kind { get; set; } = string.Empty;
    public bool IsDefault { get; set; }
    public string Status { get; set; } = "Active";
}
