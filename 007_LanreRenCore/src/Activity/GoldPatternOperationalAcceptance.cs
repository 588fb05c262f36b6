/*
 * Checks one activity against the gold-pattern floor and returns every failed rule as a message,
 * rather than stopping at the first. Evaluate canonicalises the code and resolves its taxonomy
 * node and profile. It then combines spec-registry validation, the operational depth audit,
 * sidebar counting and menu checks. MeetsGoldPatternFloor is true only when that list is empty.
 */
namespace LanreRen.Core.Activity;

/// <summary>
/// Acceptance floor for any documentary cycle: profile menus + spec coherence + live data
/// (Bakery gold pattern). Does not require a dedicated demo shell per activity.
/// </summary>
public static class GoldPatternOperationalAcceptance
{
    public const int MinSidebarItems = 4;
    public const int MinCycleScreens = 4;

    public static IReadOnlyList<string> Evaluate(string? activityCode)
    {
        var code = ActivityTaxonomy.Normalize(activityCode);
        if (code.Length == 0)
        {
            // An empty code yields this single problem, so MeetsGoldPatternFloor is false for it.
            return new[] { "missing activity code" };
        }

        code = ActivityTaxonomy.Resolve(code).Code;
        var node = ActivityTaxonomy.Resolve(code);
        var profile = ActivityCatalog.Resolve(node, null);
        var problems = new List<string>();

        if (!ActivityOperationalSpecRegistry.HasLiveOperationalDepth(code))
        {
            problems.Add("operational spec is not live (hand-crafted or dedicated cycle required)");
        }

        var spec = ActivityOperationalSpecRegistry.For(node, profile);
        problems.AddRange(ActivityOperationalSpecRegistry.Validate(spec, profile));

        // An activity with three cycle screens fails here even if its spec otherwise validates.
        if (spec.PrimaryCycleScreenIds.Count < MinCycleScreens)
        {
            problems.Add($"primary cycle screens {spec.PrimaryCycleScreenIds.Count} < {MinCycleScreens}");
        }

        var depth = ActivityOperationalDepthAudit.Scan(node, profile);
        // Only critical gaps fail acceptance; gaps of lower severity from the audit are dropped.
        problems.AddRange(depth.Gaps.Where(g => g.Severity == ActivityOperationalDepthAudit.GapSeverity.Critical)
            .Select(g => g.Message));

        var sidebarItems = ActivitySidebarMetrics.CountSidebarItems(profile);
        if (sidebarItems < MinSidebarItems)
        {
            problems.Add($"sidebar operational items {sidebarItems} < {MinSidebarItems}");
        }

        if (!HasBrandedOpsSurface(profile))
        {
            problems.Add("missing branded ops surface (vertical menu or operational shell tab)");
        }

        if (!profile.Menus.Contains("assets", StringComparer.OrdinalIgnoreCase))
        {
            problems.Add("missing Core fixed-assets menu (required for all activities)");
        }

        // Either menu is enough; only an activity with neither is reported.
        if (!profile.Menus.Contains("home", StringComparer.OrdinalIgnoreCase)
            && !profile.Menus.Contains("finance", StringComparer.OrdinalIgnoreCase))
        {
            problems.Add("missing home/finance surface for cost centers");
        }

        return problems;
    }

    public static bool MeetsGoldPatternFloor(string? activityCode)
        => Evaluate(activityCode).Count == 0;

    private static bool HasBrandedOpsSurface(ActivityProfile profile)
    {
        bool Has(IReadOnlyList<string> menus, params string[] ids)
            => ids.Any(id => menus.Contains(id, StringComparer.OrdinalIgnoreCase));

        // Matching is case-insensitive and one listed id is enough. "role_reception" is in the
        // list, so a menu rewritten by FleetRoleWorkspaceShellCapability.Apply passes this check.
        return Has(profile.Menus,
            "bakery", "automotive", "health", "hospitality", "pharmacy", "commerce", "services",
            "activity_dedicated", "accounting_firm", "real_estate", "laboratory", "finance_group",
            "construction", "bakery_retail_billing",
            "automotive_reception", "health_reception", "hotel_reception", "commerce_reception", "role_reception");
    }
}
