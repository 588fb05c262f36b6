/*
 * Classifies an activity profile into the menu that drives its professional sidebar, and builds
 * the generic registry sidebar used when no vertical applies. ResolvePrimaryVerticalMenu runs a
 * fixed priority of checks and returns the first matching menu id, or null. SidebarDriver falls
 * back from that result to "pos", then to "registry" or "none". The registry path keeps navigation
 * items whose menu the profile enables, minus SkipSideMenus, and whose screen ActivityCatalog
 * allows. It places RegistryMenuOrder menus first and the remaining menus alphabetically.
 * FilterRegistrySidebarItems and CountRegistrySidebarItems apply the same rules, so the count
 * equals the filtered list's length.
 */
using LanreRen.Core.Automotive;
using LanreRen.Core.Bakery;
using LanreRen.Core.Commerce;
using LanreRen.Core.Construction;
using LanreRen.Core.Health;
using LanreRen.Core.Hospitality;
using LanreRen.Core.Masters;

namespace LanreRen.Core.Activity;

/// <summary>جانب الموقع المهني: ملف نشاط واحد + قائمة القدرة (بقالة، أثاث، إلخ).</summary>
public static class ActivitySidebarMetrics
{
    private static readonly string[] PrimaryVerticalOrder =
        { "automotive", "bakery", "health", "laboratory", "real_estate", "accounting_firm", "finance_group", "pharma", "commerce", "services", "hospitality", "realestate", "construction", "activity_dedicated" };

    /// <summary>
    /// Menus listed here come first in the registry sidebar, in this order; any other menu found in
    /// the navigation follows afterwards in alphabetical order.
    /// </summary>
    private static readonly string[] RegistryMenuOrder =
        { "home", "sales", "pos", "purchasing", "inventory", "finance", "employees", "assets", "projects", "reports", "admin" };

    /// <summary>
    /// Vertical menu ids that get their own sidebar; the static constructor copies them into
    /// SkipSideMenus so the registry fallback never lists them beside ordinary menus.
    /// </summary>
    private static readonly HashSet<string> ActivityOnlyMenus =
        new(StringComparer.OrdinalIgnoreCase)
        {
            "bakery", "automotive", "health", "laboratory", "real_estate", "accounting_firm", "activity_dedicated", "finance_group",
            "commerce", "pharma", "services", "hospitality", "realestate", "construction"
        };

    private static readonly HashSet<string> SkipSideMenus =
        new(StringComparer.OrdinalIgnoreCase)
        {
            "file", "tools", "help"
        };

    /// <summary>
    /// Field initializers run before this body, so both sets exist here; SkipSideMenus keeps its
    /// case-insensitive comparer, so "Bakery" in a profile's menus is skipped as well.
    /// </summary>
    static ActivitySidebarMetrics()
    {
        foreach (var id in ActivityOnlyMenus)
            SkipSideMenus.Add(id);
    }

    /// <summary>الهوية المهنية الظاهرة في جانب الموقع (ليس جانب الملف الشخصي).</summary>
    public static string? ResolvePrimaryVerticalMenu(ActivityProfile profile)
    {
        static bool Has(IReadOnlyList<string> menus, string id) =>
            menus.Contains(id, StringComparer.OrdinalIgnoreCase);

        var menus = profile.Menus;
        var code = profile.Code;

        // Checks run in priority order and the first match wins. Each of the first three accepts
        // either an explicit menu or a matching code paired with a companion menu; accounting_firm
        // needs only the menu or the code.
        if (Has(menus, "pharmacy") || (string.Equals(code, "pharmacy", StringComparison.OrdinalIgnoreCase) &&
                                         Has(menus, HealthCapability.MenuId)))
            return "pharmacy";
        if (Has(menus, "laboratory") || (string.Equals(code, "laboratory", StringComparison.OrdinalIgnoreCase) &&
                                         Has(menus, HealthCapability.MenuId)))
            return "laboratory";
        if (Has(menus, "real_estate") || (string.Equals(code, "real_estate", StringComparison.OrdinalIgnoreCase) &&
                                          Has(menus, "realestate")))
            return "real_estate";
        if (Has(menus, "accounting_firm") ||
            string.Equals(code, "accounting_firm", StringComparison.OrdinalIgnoreCase))
            return "accounting_firm";
        if (BakeryCapability.IsLive(profile) && Has(menus, BakeryCapability.MenuId))
            return BakeryCapability.MenuId;
        if (AutomotiveCapability.IsLive(profile) && Has(menus, AutomotiveCapability.MenuId))
            return AutomotiveCapability.MenuId;
        if (HotelPmsCapability.IsDedicated(code) && Has(menus, "hospitality"))
            return "hospitality";
        if (Has(menus, "commerce") && TradingCommerceCapability.IsDedicated(code))
            return "commerce";
        if (Has(menus, "construction") || ConstructionOps.IsConstructionActivity(code))
            return "construction";

        // Generic fallback where the first id present in the menus wins, so Menus ["services",
        // "realestate"] yields "services". The health menu counts only when the code is a
        // dedicated clinical activity; otherwise the loop moves on.
        foreach (var id in new[]
                 {
                     "automotive", "bakery", HealthCapability.MenuId, "pharma", "commerce",
                     "hospitality", "services", "realestate", "construction"
                 })
        {
            if (!Has(menus, id))
                continue;
            if (id == HealthCapability.MenuId && !HealthClinicalCapability.IsDedicated(code))
                continue;
            return id;
        }

        if (ActivityDedicatedRegistry.IsDedicatedShell(code) &&
            Has(menus, "activity_dedicated"))
            return "activity_dedicated";

        if (Has(menus, "finance_group"))
            return "finance_group";

        // Null means no vertical owns the sidebar; SidebarDriver and ResolveSidebarNavigation then
        // try POS and the registry.
        return null;
    }

    public static string SidebarDriver(ActivityProfile profile)
    {
        var primary = ResolvePrimaryVerticalMenu(profile);
        if (primary is not null)
            return primary;

        // POS drives the sidebar only when the feature is live and the profile also lists the pos
        // menu.
        if (profile.Features.PosLive &&
            profile.Menus.Contains("pos", StringComparer.OrdinalIgnoreCase))
            return "pos";

        // Reports "registry" only when at least one navigation item survives the menu and screen
        // filters; an empty result reports "none".
        return CountRegistrySidebarItems(profile, NavigationRegistry.For(profile)) > 0 ? "registry" : "none";
    }

    public static IReadOnlyList<NavigationItem> RegistrySidebarItems(
        ActivityProfile profile,
        IReadOnlyList<NavigationItem> nav) =>
        FilterRegistrySidebarItems(profile, nav);

    /// <summary>
    /// Counts the sidebar ResolveSidebarNavigation actually produces, which may come from a
    /// special-case list rather than the registry filter.
    /// </summary>
    public static int CountSidebarItems(ActivityProfile profile) =>
        ActivitySidebarRegistry.ResolveSidebarNavigation(profile).Count;

    private static List<NavigationItem> FilterRegistrySidebarItems(
        ActivityProfile profile,
        IReadOnlyList<NavigationItem> nav)
    {
        // Menus the profile enables, minus file, tools, help and every vertical id.
        var allowedMenus = profile.Menus
            .Where(m => !SkipSideMenus.Contains(m))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var items = new List<NavigationItem>();
        var usedMenuIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Appends a menu's items in navigation order and drops screens the catalog forbids; a menu
        // outside allowedMenus adds nothing and stays unmarked.
        void AddMenu(string menuId)
        {
            if (!allowedMenus.Contains(menuId))
                return;

            foreach (var item in nav.Where(i => i.MenuId.Equals(menuId, StringComparison.OrdinalIgnoreCase)))
            {
                if (ActivityCatalog.AllowsScreen(profile, item.ScreenId))
                    items.Add(item);
            }

            usedMenuIds.Add(menuId);
        }

        foreach (var menuId in RegistryMenuOrder)
            AddMenu(menuId);

        // Remaining menus in alphabetical order; Distinct plus the usedMenuIds check keep any menu
        // from being added twice.
        foreach (var menuId in nav.Select(i => i.MenuId).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(m => m))
        {
            if (!usedMenuIds.Contains(menuId))
                AddMenu(menuId);
        }

        return items;
    }

    /// <summary>
    /// Follows the same traversal as FilterRegistrySidebarItems without building a list; if the two
    /// drift apart, SidebarDriver can report "registry" for an empty sidebar or "none" for a
    /// non-empty one.
    /// </summary>
    private static int CountRegistrySidebarItems(
        ActivityProfile profile,
        IReadOnlyList<NavigationItem> nav)
    {
        var allowedMenus = profile.Menus
            .Where(m => !SkipSideMenus.Contains(m))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var count = 0;
        var usedMenuIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var menuId in RegistryMenuOrder)
        {
            if (!allowedMenus.Contains(menuId))
                continue;
            foreach (var item in nav.Where(i => i.MenuId.Equals(menuId, StringComparison.OrdinalIgnoreCase)))
            {
                if (ActivityCatalog.AllowsScreen(profile, item.ScreenId))
                    count++;
            }

            usedMenuIds.Add(menuId);
        }

        foreach (var menuId in nav.Select(i => i.MenuId).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(m => m))
        {
            if (usedMenuIds.Contains(menuId))
                continue;
            if (!allowedMenus.Contains(menuId))
                continue;
            foreach (var item in nav.Where(i => i.MenuId.Equals(menuId, StringComparison.OrdinalIgnoreCase)))
            {
                if (ActivityCatalog.AllowsScreen(profile, item.ScreenId))
                    count++;
            }
        }

        return count;
    }
}
