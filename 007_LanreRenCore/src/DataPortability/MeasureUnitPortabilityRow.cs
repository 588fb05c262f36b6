/*
 * Holds one unit of measure as flat settable values for export and import; Status starts as Active
 * and strings as empty.
 */
namespace LanreRen.Core.DataPortability;

/// <summary>Unit-of-measure export/import row.</summary>
public sealed class MeasureUnitPortabilityRow
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Symbol { get; set; } = string.Empty;
    public string Status { get; set; } = "Active";
    public int SortOrder { get; set; }
}
