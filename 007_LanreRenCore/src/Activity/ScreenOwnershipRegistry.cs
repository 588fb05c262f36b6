/*
 * Looks up the screen list an activity profile owns, either for one activity code or summed over
 * every taxonomy entry.
 */
namespace LanreRen.Core.Activity;

public static class ScreenOwnershipRegistry
{
    public static IReadOnlyList<string> OwnedScreens(ActivityProfile profile)
        => profile.Screens;

    /// <summary>Resolves taxonomy code (same as /api/activity/context); unknown → retail shell.</summary>
    public static IReadOnlyList<string> For(string? activityCode)
        => OwnedScreens(ActivityCatalog.Resolve(ActivityTaxonomy.Resolve(activityCode)));

    /// <summary>
    /// Counts are summed per activity, so a screen shared by several activities is counted once for
    /// each of them.
    /// </summary>
    public static int CountForFleet()
        => ActivityTaxonomy.All().Sum(n => OwnedScreens(ActivityCatalog.Resolve(n)).Count);
}
