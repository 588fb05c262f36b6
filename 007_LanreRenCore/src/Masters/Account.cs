namespace LanreRen.Core.Masters;

/// <summary>
/// One node of a branch's chart of accounts. Code holds the qualified form
/// "company/branch/local" (see <see cref="AccountNumbering"/>); LocalCode keeps the bare local
/// code it is built from. Kind is "Header" for grouping nodes and "Posting" for ledger accounts.
/// </summary>
public sealed class Account
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid BranchId { get; set; }
    public Guid? ParentId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string LocalCode { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string LocalName { get; set; } = string.Empty;
    /// <summary>Asset | Liability | Equity | Income | Expense</summary>
    public string Type { get; set; } = string.Empty;
    /// <summary>Header | Posting</summary>
    public string Kind { get; set; } = "Posting";
    /// <summary>Depth in the tree; top-level headers are level 1.</summary>
    public int Level { get; set; }
    /// <summary>Ids from the root down to this node, e.g. "/{rootId}/{id}".</summary>
    public string Path { get; set; } = string.Empty;
    public string Status { get; set; } = "Active";
    /// <summary>Debit | Credit</summary>
    public string NormalBalance { get; set; } = string.Empty;
    public string? CurrencyCode { get; set; }
    public bool IsFrozen { get; set; }
    public int SortOrder { get; set; }
    /// <summary>Lowest local code children of this header may take (digits only).</summary>
    public string? RangeFrom { get; set; }
    /// <summary>Highest local code children of this header may take (digits only).</summary>
    public string? RangeTo { get; set; }
    public string? Notes { get; set; }
    public bool UseInReports { get; set; } = true;
    public bool UseInBudgets { get; set; }
}
