namespace LanreRen.Core.Activity;

/// <summary>
/// Cobertura activity × blueprint / nav.  
/// <para>Dois mundos explícitos:</para>
/// <list type="bullet">
///   <item><b>Operacional</b> — ANM/registry/nav; gap vs blueprint = verdade de coerência.</item>
///   <item><b>Documentos / shell</b> — SH-/AD- e operational-cycle overlays sem nó de nav por design.</item>
/// </list>
/// </summary>
public static class ActivityScreenCoverage
{
    /// <summary>
    /// Only the first two lists count as a gap in WithAnyGap; registry screens without a nav item
    /// are reported but never counted.
    /// </summary>
    public sealed record ActivityGapReport(
        string ActivityCode,
        IReadOnlyList<string> NavItemsMissingScreenEntitlement,
        IReadOnlyList<string> BlueprintMissingScreens,
        IReadOnlyList<string> RegistryScreenIdsWithoutNavItem);

    public static ActivityGapReport Analyze(ActivityNode node)
        => Analyze(ActivityCatalog.Resolve(node, null));

    public static ActivityGapReport Analyze(ActivityProfile profile)
    {
        var navMissing = new List<string>();
        // Primary-cycle screens count as entitled even when the catalog does not allow them.
        var cycleAllow = ActivityOperationalSpecRegistry.For(profile.Code)
            .PrimaryCycleScreenIds.ToHashSet(StringComparer.OrdinalIgnoreCase);

        foreach (var item in NavigationRegistry.For(profile))
        {
            // Each gap is recorded as "itemId→screenId"; the same screen can appear once per nav
            // item.
            if (!ActivityCatalog.AllowsScreen(profile, item.ScreenId) && !cycleAllow.Contains(item.ScreenId))
                navMissing.Add($"{item.Id}→{item.ScreenId}");
        }

        var blueprintIssues = ActivityOperationalBlueprint.ValidateProfile(profile).ToList();

        // Só rotas operacionais orphan-candidate — ignora SH-/AD- e overlays de documento (ciclo).
        var navScreenIds = NavigationRegistry.For(profile)
            .Select(i => i.ScreenId)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Ids containing '/' are dropped as document overlays, and SH- and AD- shells are dropped
        // too, so only plain operational ids remain.
        var orphanOperational = ScreenOwnershipRegistry.OwnedScreens(profile)
            .Where(s => !navScreenIds.Contains(s))
            .Where(s => !IsDocumentOrShellScreen(s))
            .Where(s => !s.Contains('/'))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        return new ActivityGapReport(
            profile.Code,
            navMissing,
            blueprintIssues,
            orphanOperational);
    }

    public static IReadOnlyList<ActivityGapReport> AnalyzeAllTaxonomy()
        => ActivityTaxonomy.All().Select(Analyze).ToArray();

    public static IReadOnlyList<ActivityGapReport> WithAnyGap(IEnumerable<ActivityGapReport> reports)
        => reports.Where(r =>
                r.NavItemsMissingScreenEntitlement.Count > 0
                || r.BlueprintMissingScreens.Count > 0)
            .ToArray();

    /// <summary>Shells documentais e overlays — não contam como gap de nav operacional.</summary>
    private static bool IsDocumentOrShellScreen(string screenId)
    {
        // The match ignores case, so "sh-" is also treated as a shell.
        if (screenId.StartsWith("SH-", StringComparison.OrdinalIgnoreCase))
            return true;
        // Document overlays are /slug/documentId — already filtered by '/'; this helper keeps SH-/AD- only
        if (screenId.StartsWith("AD-", StringComparison.OrdinalIgnoreCase))
            return true;
        return false;
    }
}
