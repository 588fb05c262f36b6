namespace LanreRen.Core.Masters;

/// <summary>
/// Tree guard for AssetCategory.ParentId: walk the proposed parent's ancestors and reject
/// if the chain reaches this row (would form a cycle). Bounded at 256 hops as a
/// defence-in-depth check against a pre-corrupted table; uses a caller-supplied map.
/// </summary>
public static class AssetCategoryTree
{
    /// <summary>
    /// Returns true when the proposed parent is the row itself or any ancestor of it; a null parent
    /// is always allowed.
    /// </summary>
    public static bool WouldCreateCycle(AssetCategory row, Guid? newParentId, IReadOnlyDictionary<Guid, AssetCategory> byId)
    {
        if (newParentId is null) return false;
        if (newParentId == row.Id) return true;
        var current = newParentId;
        var hops = 0;
        // The 256-hop cap ends the walk on a loop that already exists, and hitting the cap counts
        // as no cycle.
        while (current is not null && hops++ < 256)
        {
            if (current == row.Id) return true;
            // An ancestor missing from the map ends the chain and is treated as a root.
            if (!byId.TryGetValue(current.Value, out var ancestor)) return false;
            current = ancestor.ParentId;
        }
        return false;
    }
}
