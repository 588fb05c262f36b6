/*
 * Validates and orders per-user navigation pins. CanPin checks a requested pin against the
 * navigation registry, the caller's activity and the favorite cap, while TouchRecent rebuilds the
 * recent list with the incoming item first.
 */
namespace LanreRen.Core.Activity;

using LanreRen.BuildingBlocks;

public sealed class NavigationPin
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid UserId { get; set; }
    public string Kind { get; set; } = "Favorite";
    public string ItemId { get; set; } = string.Empty;
    public string? Label { get; set; }
    public string? Folder { get; set; }
    public int SortOrder { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }
}

public static class NavigationPinRules
{
    public const int MaxFavorites = 20;
    public const int MaxRecent = 15;

    public static Result CanPin(ActivityProfile profile, string itemId, IReadOnlyCollection<NavigationPin> existing, string kind)
    {
        var item = NavigationRegistry.Find(itemId ?? string.Empty);
        if (item is null) return Result.Fail("VALIDATION", "Unknown navigation item.");
        if (!NavigationRegistry.Visible(profile, item)) return Result.Fail("FORBIDDEN", "Item is outside the current activity.");
        // The favorite cap blocks a pin only when the item is absent from the existing pins, so
        // re-pinning an item already present still passes at 20.
        if (kind.Equals("Favorite", StringComparison.OrdinalIgnoreCase) &&
            existing.Count(p => p.Kind == "Favorite") >= MaxFavorites &&
            existing.All(p => !p.ItemId.Equals(item.Id, StringComparison.OrdinalIgnoreCase)))
            return Result.Fail("VALIDATION", "Favorite limit is 20.");
        return Result.Ok();
    }

    public static IReadOnlyList<NavigationPin> TouchRecent(IEnumerable<NavigationPin> current, NavigationPin incoming)
    {
        // Rows for the same item are dropped to avoid duplicates, and only the 14 newest are kept,
        // so adding the incoming row gives at most 15.
        var rows = current.Where(p => p.Kind == "Recent" && !p.ItemId.Equals(incoming.ItemId, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(p => p.UpdatedAt).Take(MaxRecent - 1).ToList();
        incoming.Kind = "Recent";
        incoming.SortOrder = 0;
        rows.Insert(0, incoming);
        // Renumbers every returned row from 0, changing the passed-in pins themselves, so
        // SortOrder matches list position.
        for (var i = 0; i < rows.Count; i++) rows[i].SortOrder = i;
        return rows;
    }
}
