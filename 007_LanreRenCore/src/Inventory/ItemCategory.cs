using System;

namespace LanreRen.Core.Inventory;

/// <summary>
/// Company-scoped, single-parent-tree product taxonomy. A node with
/// <see cref="ParentId"/> == <c>null</c> is a Root; every other node nests under
/// exactly one parent (a tree, not a DAG —
/// <see cref="ItemCategoryTree.WouldCreateCycle"/> is the safeguard
/// against a node ever becoming its own ancestor). Siblings are ordered by
/// <see cref="SortOrder"/>.
/// </summary>
public sealed class ItemCategory
{
    /// <summary>
    /// Tenant, company and optional branch scope every category; the tree helpers do not filter by
    /// them, so callers pass one company's rows only.
    /// </summary>
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }

    /// <summary>
    /// <c>null</c> = Root. Cycle prevention is application-level
    /// (<see cref="ItemCategoryTree.WouldCreateCycle"/>).
    /// </summary>
    public Guid? ParentId { get; set; }

    /// <summary>Stable developer slug.</summary>
    public string Code { get; set; } = string.Empty;

    /// <summary>
    /// Name is the fallback label and the secondary sort key, compared case-insensitively by the
    /// tree helpers.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>Local-language label, preferred over <see cref="Name"/> for display.</summary>
    public string? LocalName { get; set; }

    /// <summary>Ordering among siblings — list surfaces order by this first,
    /// then <see cref="Name"/>.</summary>
    public int SortOrder { get; set; }

    /// <summary>Active | On Hold | Closed.</summary>
    public string Status { get; set; } = "Active";
}
