/*
 * Turns navigation items into LearningNavTarget values only after three checks against the
 * activity profile: the item is visible, ActivityCatalog allows its screen, and InventedScreen
 * does not flag it. ResolveNav finds the item by id and then checks it, FromNavigationItem checks
 * an item the caller already holds, and Related maps many ids through ResolveNav. Any failed check
 * gives null.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Learning;

public static class LearningScreenRegistry
{
    /// <summary>
    /// An unknown id and a filtered-out item both give null, so callers cannot tell the two apart.
    /// </summary>
    public static LearningNavTarget? ResolveNav(ActivityProfile profile, string navItemId)
    {
        var item = NavigationRegistry.Find(navItemId);
        if (item is null || !NavigationRegistry.Visible(profile, item))
            return null;

        if (!ActivityCatalog.AllowsScreen(profile, item.ScreenId))
            return null;

        if (NavigationRegistry.InventedScreen(item.ScreenId))
            return null;

        return ToTarget(item);
    }

    public static IReadOnlyList<LearningNavTarget> Related(ActivityProfile profile, IEnumerable<string> navItemIds)
    {
        var list = new List<LearningNavTarget>();
        // Duplicate ids are dropped case-insensitively, so "Sales" and "sales" resolve once. Ids
        // that fail ResolveNav are left out without notice.
        foreach (var id in navItemIds.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            var target = ResolveNav(profile, id);
            if (target is not null)
                list.Add(target);
        }

        return list;
    }

    /// <summary>
    /// Runs the same three checks as ResolveNav but skips the Find lookup. Both methods need the
    /// same changes to stay in step.
    /// </summary>
    public static LearningNavTarget? FromNavigationItem(ActivityProfile profile, NavigationItem item)
    {
        if (!NavigationRegistry.Visible(profile, item))
            return null;
        if (!ActivityCatalog.AllowsScreen(profile, item.ScreenId))
            return null;
        if (NavigationRegistry.InventedScreen(item.ScreenId))
            return null;
        return ToTarget(item);
    }

    private static LearningNavTarget ToTarget(NavigationItem item) =>
        new(item.Id, item.MenuId, item.ScreenId, item.LabelAr, item.LabelEn);
}
