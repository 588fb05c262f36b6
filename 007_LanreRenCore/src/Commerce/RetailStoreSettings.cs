/*
 * Holds retail point-of-sale switches keyed by tenant, company and an optional branch, along with
 * a numbering series, notes and an update stamp.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Commerce;

/// <summary>Company/branch flags for POS retail discipline (header owns flags; POS enforces).</summary>
public sealed class RetailStoreSettings : IOperatingActivityScoped
{
    public Guid Id { get; set; }

    public Guid TenantId { get; set; }

    public Guid CompanyId { get; set; }

    public Guid? BranchId { get; set; }

    public string NumberingSeries { get; set; } = "RTL";

    /// <summary>
    /// Three switches start on and negative stock starts off, so a new record is strict until
    /// changed.
    /// </summary>
    public bool RequireOpenShiftForSale { get; set; } = true;

    public bool RequireReceiptForReturn { get; set; } = true;

    public bool RequireApprovalOnDrawerVariance { get; set; } = true;

    public bool AllowNegativeStockAtPos { get; set; }

    public string Notes { get; set; } = string.Empty;

    public DateTimeOffset UpdatedAt { get; set; }

    public string ActivityCode { get; set; }
}
