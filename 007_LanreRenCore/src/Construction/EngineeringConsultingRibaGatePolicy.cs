/*
 * Decides whether an Approve action on a cycle is blocked. For the engineering_consulting
 * activity, approving a cycle whose key starts with the stage-advance prefix is refused unless the
 * payload text carries gateApproved true. Every earlier exit returns false with a null reason, so
 * only the final path sets one.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Construction;

/// <summary>
/// RIBA stage advance requires gate approval before cycle approval (activityCode engineering_consulting).
/// </summary>
public static class EngineeringConsultingRibaGatePolicy
{
    public const string StageAdvancePrefix = "riba.stage.advance";

    public static bool BlocksCycleTransition(
        string? activityCode,
        string? cycleKey,
        string? action,
        string? payloadJson,
        out string? reason)
    {
        reason = null;
        if (!string.Equals(
                ActivityTaxonomy.Normalize(activityCode),
                "engineering_consulting",
                StringComparison.OrdinalIgnoreCase))
            return false;
        if (!string.Equals(action?.Trim() ?? "", "Approve", StringComparison.OrdinalIgnoreCase))
            return false;
        var key = cycleKey?.Trim() ?? "";
        // The prefix match ignores case, so any key beginning with it, even in other casing,
        // qualifies.
        if (!key.StartsWith(StageAdvancePrefix, StringComparison.OrdinalIgnoreCase))
            return false;

        if (PayloadGateApproved(payloadJson))
            return false;

        reason = "RIBA stage advance requires an approved gate (gateApproved:true on cycle payload).";
        return true;
    }

    internal static bool PayloadGateApproved(string? payloadJson)
    {
        if (string.IsNullOrWhiteSpace(payloadJson)) return false;
        // This is a substring test, not JSON parsing. Only the two spacings shown match, so true
        // on the next line does not count, while a match anywhere in the text does, including
        // inside nested objects.
        return payloadJson.Contains("\"gateApproved\":true", StringComparison.OrdinalIgnoreCase)
               || payloadJson.Contains("\"gateApproved\": true", StringComparison.OrdinalIgnoreCase);
    }
}
