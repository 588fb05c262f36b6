/*
 * Holds one party as flat settable values for export and import; strings start empty and Status
 * starts as Active.
 */
namespace LanreRen.Core.DataPortability;

/// <summary>Party export/import row.</summary>
public sealed class PartyPortabilityRow
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string LocalName { get; set; } = string.Empty;
    /// <summary>
    /// Both flags may be true, making one party a customer and a supplier.
    /// </summary>
    public bool IsCustomer { get; set; }
    public bool IsSupplier { get; set; }
    public string Currency { get; set; } = string.Empty;
    public string Status { get; set; } = "Active";
    public string Phone { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
}
