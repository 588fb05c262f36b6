/*
 * Decides whether a request naming an activity code may run against a store's operating activity,
 * either by lane or by exact code. Every check rejects a code that is empty after normalization.
 */
namespace LanreRen.Core.Activity;

/// <summary>
/// One store installation serves one operational activity.
/// Requests may name another activity only when it resolves to the same
/// operational lane; legacy merged codes must match exactly.
/// </summary>
public static class ActivityOperatingScope
{
    public static bool Allows(string? operatingActivityCode, string? requestedActivityCode)
    {
        var operating = ActivityTaxonomy.Normalize(operatingActivityCode);
        var requested = ActivityTaxonomy.Normalize(requestedActivityCode);
        if (operating.Length == 0 || requested.Length == 0)
            return false;

        // Legacy codes are kept out of lane matching: if either side is one, only an identical
        // code passes. So 'construction' does not match 'general_contracting', even though it
        // merges there.
        if (ActivityNominalMerge.IsLegacyMergedCode(operating)
            || ActivityNominalMerge.IsLegacyMergedCode(requested))
            return operating.Equals(requested, StringComparison.OrdinalIgnoreCase);

        // Both sides go through merge and alias resolution, so two different aliases of the same
        // official code are allowed.
        var operatingLane = ActivityNominalMerge.Canonicalize(operating);
        var requestedLane = ActivityNominalMerge.Canonicalize(requested);
        return operatingLane.Equals(requestedLane, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Strict same-code match.
    /// </summary>
    public static bool AllowsExactOperatingActivity(string? operatingActivityCode, string? requestedActivityCode)
    {
        var operating = ActivityTaxonomy.Normalize(operatingActivityCode);
        var requested = ActivityTaxonomy.Normalize(requestedActivityCode);
        if (operating.Length == 0 || requested.Length == 0)
            return false;
        return operating.Equals(requested, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The tenant operating code takes precedence, and the profile code is used only when the
    /// tenant code is null, empty or whitespace. Matching here is by exact code, not by lane.
    /// </summary>
    public static bool AllowsForIsolatedStore(string? tenantOperatingActivityCode, string? profileActivityCode, string? requestedRegistryCode)
    {
        var operating = string.IsNullOrWhiteSpace(tenantOperatingActivityCode)
            ? profileActivityCode
            : tenantOperatingActivityCode;
        return AllowsExactOperatingActivity(operating, requestedRegistryCode);
    }
}
