/*
 * Describes one depreciation run and the amount booked for each asset in it. The run holds its
 * lines in Lines, and each AssetDepreciationLine also names its run through RunId and its asset
 * through AssetId and AssetCode. JournalEntryId is nullable, so a run can exist without a linked
 * journal entry.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Assets;

public sealed class AssetDepreciationRun
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Number { get; set; } = string.Empty;
    public string PeriodCode { get; set; } = string.Empty;
    public DateTimeOffset RunDate { get; set; }
    public string State { get; set; } = "Draft";
    public decimal TotalAmount { get; set; }
    public Guid? JournalEntryId { get; set; }
    public string? Notes { get; set; }
    public List<AssetDepreciationLine> Lines { get; set; } = new();
}

public sealed class AssetDepreciationLine
{
    public Guid Id { get; set; }
    public Guid RunId { get; set; }
    public Guid AssetId { get; set; }
    public string AssetCode { get; set; } = string.Empty;
    public decimal Amount { get; set; }
}
