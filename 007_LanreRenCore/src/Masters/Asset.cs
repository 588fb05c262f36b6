/*
 * Holds one fixed asset's identity, placement, cost and depreciation inputs, GL account codes and
 * lease terms as plain settable properties with no logic; numeric fields default to zero except
 * UsefulLifeMonths.
 */
namespace LanreRen.Core.Masters;

/// <summary>
/// Fixed asset register row: cost, depreciation settings and GL links; leased assets also carry
/// the IFRS 16 lease terms (see Leases.Ifrs16LeaseEngine).
/// </summary>
public sealed class Asset
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    /// <summary>
    /// Nullable, unlike CompanyId, so an asset can be recorded without a branch.
    /// </summary>
    public Guid? BranchId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Category { get; set; }
    public string? Subcategory { get; set; }
    public string? Barcode { get; set; }
    public string? SerialTag { get; set; }
    public string? Manufacturer { get; set; }
    public string? Model { get; set; }
    public string? Condition { get; set; }
    public string? Location { get; set; }
    public string? Department { get; set; }
    public string? CostCenterCode { get; set; }
    public string? ProjectCode { get; set; }
    public DateTimeOffset? AcquisitionDate { get; set; }
    public DateTimeOffset? InServiceDate { get; set; }
    public decimal OriginalCost { get; set; }
    public decimal SalvageValue { get; set; }
    /// <summary>
    /// Defaults to 60 months, that is five years, when a new row does not set it.
    /// </summary>
    public int UsefulLifeMonths { get; set; } = 60;
    /// <summary>SL (straight-line) | DB (double-declining balance)</summary>
    public string DepreciationMethod { get; set; } = "SL";
    /// <summary>
    /// A stored running total that is not derived from the cost fields here; it starts at zero.
    /// </summary>
    public decimal AccumulatedDepreciation { get; set; }
    /// <summary>
    /// GL links are held as plain account code strings, not Account Ids; null means no account is
    /// set for that role.
    /// </summary>
    public string? AssetAccountCode { get; set; }
    public string? AccumDepAccountCode { get; set; }
    public string? ExpenseAccountCode { get; set; }
    public string? GainAccountCode { get; set; }
    public string? LossAccountCode { get; set; }
    public bool IsLeased { get; set; }
    public DateTimeOffset? LeaseCommencement { get; set; }
    public int LeaseTermMonths { get; set; }
    public decimal LeasePaymentAmount { get; set; }
    /// <summary>Monthly | Quarterly | SemiAnnual | Annual</summary>
    public string? LeasePaymentFrequency { get; set; }
    /// <summary>Annual discount rate in percent.</summary>
    public decimal LeaseDiscountRate { get; set; }
    /// <summary>
    /// Stored amounts; this type does not compute them from the lease terms.
    /// </summary>
    public decimal LeaseLiability { get; set; }
    public decimal RightOfUseCost { get; set; }
    /// <summary>Draft | InService | Capitalized | FullyDepreciated | Disposed</summary>
    public string Status { get; set; } = "InService";
    public string? Notes { get; set; }
}
