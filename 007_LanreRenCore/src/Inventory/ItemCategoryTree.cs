namespace LanreRen.Core.Inventory;

/// <summary>
/// Read-time helpers over the company-scoped <c>ItemCategory</c> table.
/// Everything here is pure (no DB, no auth), so the rule set is directly
/// unit-testable.
///
/// A Category is strictly a single-parent tree: at most one parent, never a DAG.
/// <c>ParentId == null</c> for a Root. Cycle prevention lives at save time
/// (see <see cref="WouldCreateCycle"/>).
/// </summary>
public static class ItemCategoryTree
{
    /// <summary>A node is a Root when its <see cref="ItemCategory.ParentId"/> is
    /// <c>null</c>.</summary>
    public static bool IsRoot(ItemCategory row) => row.ParentId is null;

    /// <summary>
    /// Every Root (a node with <c>ParentId == null</c>), sorted by
    /// <see cref="ItemCategory.SortOrder"/> then <see cref="ItemCategory.Name"/>.
    /// Callers pass the full filtered list — this helper never queries the DB
    /// itself.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<ItemCategory> Roots(System.Collections.Generic.IEnumerable<ItemCategory> all)
        => all.Where(IsRoot)
              .OrderBy(c => c.SortOrder)
              .ThenBy(c => c.Name, System.StringComparer.OrdinalIgnoreCase)
              .ToList();

    /// <summary>Every node whose direct <see cref="ItemCategory.ParentId"/> is
    /// <paramref name="parentId"/> (pass <c>null</c> to list the Roots — the same
    /// set <see cref="Roots"/> returns), sorted by
    /// <see cref="ItemCategory.SortOrder"/> then <see cref="ItemCategory.Name"/>.</summary>
    public static System.Collections.Generic.IReadOnlyList<ItemCategory> ChildrenOf(System.Guid? parentId, System.Collections.Generic.IEnumerable<ItemCategory> all)
        => all.Where(c => c.ParentId == parentId)
              .OrderBy(c => c.SortOrder)
              .ThenBy(c => c.Name, System.StringComparer.OrdinalIgnoreCase)
              .ToList();

    /// <summary>
    /// True when saving <paramref name="row"/> with the proposed
    /// <paramref name="newParentId"/> would form a cycle — i.e. the proposed
    /// parent is <paramref name="row"/> itself, or one of <paramref name="row"/>'s
    /// own descendants (walking the proposed parent's ancestor chain would then
    /// reach back to <paramref name="row"/>).
    /// </summary>
    public static bool WouldCreateCycle(ItemCategory row, System.Guid? newParentId, System.Collections.Generic.IReadOnlyDictionary<System.Guid, ItemCategory> byId)
    {
        // A null parent returns before the self-check, so clearing the parent of any node is
        // always accepted, even one already stored inside a loop.
        if (newParentId is null)
            return false; // making this a Root cannot form a cycle by itself.

        // Caught before the walk so a self-parent is rejected even when the row itself is absent
        // from the lookup.
        if (newParentId == row.Id)
            return true;

        // Walk the proposed parent's ancestor chain: if it ever reaches `row.Id`,
        // `row.Id` is one of its ancestors already, so pointing `row` at it would
        // close the loop. A hard cap guards against a pre-existing cycle that
        // somehow got stored looping forever.
        System.Guid? current = newParentId;
        // After 256 steps the walk stops and reports no cycle, so a chain deeper than that, or an
        // existing stored loop not passing through row, is accepted.
        var guard = 0;
        while (current is not null && guard++ < 256)
        {
            if (current == row.Id)
                return true;
            // A dangling parent id ends the chain as if it reached a Root, so the save is allowed.
            if (!byId.TryGetValue(current.Value, out var node))
                return false; // parent row missing from the lookup; nothing above it to reach.
            current = node.ParentId;
        }
        return false;
    }

    /// <summary>
    /// Display label for a row: its <see cref="ItemCategory.LocalName"/>
    /// when present, else the base <see cref="ItemCategory.Name"/>.
    /// </summary>
    public static string DisplayLabel(ItemCategory row)
        => !string.IsNullOrWhiteSpace(row.LocalName) ? row.LocalName! : row.Name;

    /// <summary>
    /// A flat path label: "ParentName › ChildName" when this row has
    /// a known parent in <paramref name="byId"/>, else just this row's own
    /// <see cref="DisplayLabel"/>.
    /// </summary>
    public static string PathLabel(ItemCategory row, System.Collections.Generic.IReadOnlyDictionary<System.Guid, ItemCategory> byId)
        => row.ParentId is not null && byId.TryGetValue(row.ParentId.Value, out var parent)
            ? $"{DisplayLabel(parent)} › {DisplayLabel(row)}"
            : DisplayLabel(row);
}
