/*
 * Resolves an activity code to a taxonomy node and catalog profile, then builds its operational
 * spec, trying ActivityOperationalSpecLive first and using the builder's default only when that
 * fails. Every spec from For goes through Finalize, which rebuilds the required-screen list and
 * the uniqueness key. All repeats this for each picker node. Validate reports problems as strings
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanreRen.Core.Activity;

public static class ActivityOperationalSpecRegistry
{
    public static ActivityOperationalSpec For(string activityCode)
    {
        var node = ActivityTaxonomy.Resolve(activityCode);
        var profile = ActivityCatalog.Resolve(node, null);
        return For(node, profile);
    }

    public static ActivityOperationalSpec For(ActivityNode node, ActivityProfile profile)
    {
        ActivityOperationalSpec spec;
        if (ActivityOperationalSpecLive.TryBuild(node, profile, out spec))
            return Finalize(node, profile, spec);

        spec = ActivityOperationalSpecBuilder.BuildDefault(node, profile);

        return Finalize(node, profile, spec);
    }

    public static IReadOnlyList<ActivityOperationalSpec> All() =>
        ActivityTaxonomy.ForActivityPicker()
            .Select(n => For(n, ActivityCatalog.Resolve(n, null)))
            .ToArray();

    public static bool HasLiveOperationalDepth(string activityCode)
    {
        var node = ActivityTaxonomy.Resolve(activityCode);
        var profile = ActivityCatalog.Resolve(node, null);
        ActivityOperationalSpec spec;
        // Only the live attempt's success is returned; the built spec is discarded and never
        // finalized.
        return ActivityOperationalSpecLive.TryBuild(node, profile, out spec);
    }

    /// <summary>
    /// An empty list means the spec passed; screen comparisons ignore case.
    /// </summary>
    public static IReadOnlyList<string> Validate(ActivityOperationalSpec spec, ActivityProfile profile)
    {
        var issues = new List<string>();
        var screenSet = profile.Screens.ToHashSet(StringComparer.OrdinalIgnoreCase);

        foreach (var screenId in spec.RequiredScreenIds)
        {
            if (!screenSet.Contains(screenId))
                issues.Add($"required screen missing from profile: {screenId}");
        }

        // A blueprint screen the profile does not offer is skipped, so only offered-but-unlisted
        // screens are flagged.
        foreach (var screenId in ActivityOperationalBlueprint.RequiredScreensForProfile(profile))
        {
            if (screenSet.Contains(screenId) && !spec.RequiredScreenIds.Contains(screenId, StringComparer.OrdinalIgnoreCase))
                issues.Add($"blueprint screen not listed in spec: {screenId}");
        }

        if (spec.DashboardKpis.Count < 5)
            issues.Add("need at least 5 activity-specific KPIs");

        if (spec.PrimaryCycleScreenIds.Count < 4)
            issues.Add("need at least 4 primary cycle screens");

        return issues;
    }

    private static ActivityOperationalSpec Finalize(ActivityNode node, ActivityProfile profile, ActivityOperationalSpec draft)
    {
        var mandatory = ActivityOperationalBlueprint.RequiredScreensForProfile(profile);
        var screenSet = profile.Screens.ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Order is draft, then blueprint, then cycle screens; Distinct keeps the first spelling.
        // Example: draft [Orders], blueprint [orders, Stock], cycle [Pos], profile {Orders, Stock}
        // gives [Orders, Stock].
        var required = draft.RequiredScreenIds
            .Concat(mandatory)
            .Concat(draft.PrimaryCycleScreenIds)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Where(screenSet.Contains)
            .ToArray();

        // Any key already on the draft is ignored and recomputed from these draft values.
        var uniqueness = ActivityOperationalSpecBuilder.ComputeUniquenessKey(
            node.Code,
            draft.PrimaryProcessAr,
            draft.DashboardKpis.Select(k => k.Id),
            draft.PrimaryCycleScreenIds);

        return draft with { RequiredScreenIds = required, UniquenessKey = uniqueness };
    }
}
