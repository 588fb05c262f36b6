/*
 * Holds one warehouse as three text values for export and import, each starting empty.
 */
namespace LanreRen.Core.DataPortability;

/// <summary>Warehouse export/import row.</summary>
public sealed class WarehousePortabilityRow
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string WarehouseKind { get; set; } = string.Empty;
}
