/*
 * Builds the sidebar actually shown for an activity profile and packages it with profile data as a
 * contract. BuildContract takes the driver label from ActivitySidebarMetrics and loads the
 * registry navigation once. It passes that navigation to ResolveSidebarNavigation, which picks one
 * source in a fixed order: wholesale, retail, construction or fleet desks, dedicated private
 * desks, pharmacy items, the vertical menu, POS items, and finally the registry filter. The first
 * branch that applies returns, so items from later sources are never mixed in.
 */
using LanreRen.Core.Automotive;
using LanreRen.Core.Bakery;
using LanreRen.Core.Commerce;
using LanreRen.Core.Construction;
using LanreRen.Core.Finance;
using LanreRen.Core.Health;
using LanreRen.Core.Hospitality;
using LanreRen.Core.Masters;

namespace LanreRen.Core.Activity;

/// <summary>
/// الجانب المهني واحد لكل نشاط — يُحمَّل من السجل `ActivityCatalog` + `NavigationRegistry`.
/// المسار → السجل → كل ما تملكه القدرة → جانب الموقع.
/// </summary>
public static class ActivitySidebarRegistry
{
    /// <summary>
    /// Snapshot of one activity's sidebar. SidebarItemCount counts the resolved sidebar, while
    /// VisibleNavItems counts all registry navigation before any filtering, so the two usually
    /// differ.
    /// </summary>
    public sealed record ActivitySidebarContract(
        string ActivityCode,
        string NameAr,
        string NameEn,
        string Category,
        string SidebarDriver,
        int SidebarItemCount,
        int VisibleNavItems,
        IReadOnlyList<string> EnabledMenus,
        IReadOnlyList<SidebarItemContract> SidebarItems);

    public sealed record SidebarItemContract(
        string Id,
        string MenuId,
        string ScreenId,
        string LabelAr,
        string LabelEn);

    /// <summary>عناصر جانب الموقع للهوية المحددة (واحدة فقط — لا خلط مع نشاط معرّف).</summary>
    public static IReadOnlyList<NavigationItem> NavigationFor(ActivityProfile profile) =>
        NavigationRegistry.For(profile);

    public static ActivitySidebarContract BuildContract(ActivityProfile profile)
    {
        // The driver comes from a separate classification: vertical, pos, registry or none. It
        // does not name the special-case list chosen below; a wholesale code still gets its
        // wholesale list whatever the driver says.
        var driver = ActivitySidebarMetrics.SidebarDriver(profile);
        var nav = NavigationRegistry.For(profile);
        // Passing nav here saves a second registry lookup inside ResolveSidebarNavigation.
        var sidebarNav = ResolveSidebarNavigation(profile, nav);
        var items = sidebarNav
            .Select(i => new SidebarItemContract(i.Id, i.MenuId, i.ScreenId, i.LabelAr, i.LabelEn))
            .ToArray();

        return new ActivitySidebarContract(
            profile.Code,
            profile.NameAr,
            profile.NameEn,
            profile.Category,
            driver,
            items.Length,
            nav.Count,
            profile.Menus.ToArray(),
            items);
    }

    /// <summary>العناصر الظاهرة فعلياً في جانب الموقع.</summary>
    internal static IReadOnlyList<NavigationItem> ResolveSidebarNavigation(
        ActivityProfile profile,
        IReadOnlyList<NavigationItem>? navItems = null)
    {
        var nav = navItems ?? NavigationRegistry.For(profile);
        // Resolved up front but used only from the dedicated-desks branch onward; the three
        // branches before it ignore the vertical.
        var vertical = ActivitySidebarMetrics.ResolvePrimaryVerticalMenu(profile);

        if (WholesaleTradingOperationalSidebar.Applies(profile.Code))
            return WholesaleTradingOperationalSidebar.Navigation(profile);

        if (RetailOperationalSidebar.Applies(profile.Code))
            return RetailOperationalSidebar.Navigation(profile);

        // Checked before the vertical branch, so construction codes get operational desks under
        // menu "construction". A profile that merely lists the construction menu falls through to
        // the vertical filter instead.
        if (ConstructionOps.IsConstructionActivity(profile.Code)
            || ConstructionActivityFleet.IsFleetActivity(profile.Code))
        {
            return ConstructionActivityFleet.OperationalDesksFor(profile.Code)
                .Select(d => new NavigationItem(d.Id, "construction", d.ScreenId, d.LabelAr, d.LabelEn, d.LabelEn))
                .ToArray();
        }

        // أنشطة مستقلة — كل منها شاشاته الخاصة فقط (لا منشآت/مقاولات عامة، لا خلط مع قطاعات أخرى)
        if (string.Equals(vertical, "activity_dedicated", StringComparison.OrdinalIgnoreCase) ||
            ActivityDedicatedRegistry.IsDedicatedShell(profile.Code) ||
            FinanceGroupCapability.IsDedicated(profile.Code) ||
            LogisticsCommerceIsolationCapability.IsDedicated(profile.Code) ||
            string.Equals(vertical, "finance_group", StringComparison.OrdinalIgnoreCase))
            return ActivityPersonalityNavigation.PrivateSidebarDesks(profile);

        // صيدلية مستقلة: قائمة تشغيلية فقط من كتالوج الصيدلية (own_menu) — بدون كل الصحة
        if (string.Equals(vertical, "pharmacy", StringComparison.OrdinalIgnoreCase))
        {
            // Filters by item Id through PharmacyCapability rather than by MenuId, then drops
            // screens the catalog forbids.
            return nav
                .Where(i => PharmacyCapability.IsPharmacySidebarNav(i.Id)
                            && ActivityCatalog.AllowsScreen(profile, i.ScreenId))
                .ToArray();
        }

        if (!string.IsNullOrWhiteSpace(vertical))
        {
            // Keeps only the vertical's own menu, e.g. "bakery" keeps items whose MenuId is
            // "bakery". An empty result is returned as is, with no fallback to POS or the
            // registry.
            return nav
                .Where(i => i.MenuId.Equals(vertical, StringComparison.OrdinalIgnoreCase))
                .Where(i => ActivityCatalog.AllowsScreen(profile, i.ScreenId))
                .ToArray();
        }

        if (profile.Features.PosLive &&
            profile.Menus.Contains("pos", StringComparer.OrdinalIgnoreCase))
        {
            var posIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                { "pos", "pos-shift", "pos-settings" };
            // Tables and kitchen screens join the POS set only when kitchen POS is live.
            if (profile.Features.PosKitchenLive)
            {
                posIds.Add("pos-tables");
                posIds.Add("pos-kitchen");
            }

            var posNav = nav
                .Where(i => posIds.Contains(i.Id))
                .Where(i => ActivityCatalog.AllowsScreen(profile, i.ScreenId))
                .ToArray();

            // If no item survives, three fixed POS items are returned without the catalog check,
            // and without tables or kitchen even when kitchen POS is live.
            if (posNav.Length == 0)
            {
                return
                [
                    new NavigationItem("pos", "pos", "POS-MAIN", "نقطة البيع", "Point of sale", "pos"),
                    new NavigationItem("pos-shift", "pos", "POS-SHIFT", "الوردية", "Cashier shift", "pos shift"),
                    new NavigationItem("pos-settings", "pos", "POS-SETTINGS", "إعدادات نقطة البيع", "POS settings",
                        "pos settings")
                ];
            }

            return posNav;
        }

        // بلا قائمة قطاعية — كتالوج «كل شيء تحت» + قدرات محمّلة (مبيعات، مخزون…)
        return ActivitySidebarMetrics.RegistrySidebarItems(profile, nav);
    }
}
