/*
 * Decides whether a work product may move from one status to another, using a fixed table of
 * allowed next statuses. All status comparisons ignore case.
 */
namespace LanreRen.Core.Construction;

/// <summary>Field-contractor lifecycle vocabulary (beyond the accounting Draft/Submitted/Posted/Closed).
/// Used to validate status transitions on work products.</summary>
public static class ConstructionWorkflow
{
    /// <summary>Allowed transitions per status. Same status is always allowed (no-op).</summary>
    private static readonly Dictionary<string, string[]> Allowed = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Draft"]          = ["Submitted", "Cancelled"],
        ["Submitted"]      = ["Reviewed", "Rejected", "Draft"],
        ["Reviewed"]       = ["Approved", "Rejected"],
        ["Approved"]       = ["Closed"],
        ["Rejected"]       = ["Draft"],
        ["Registered"]     = ["UnderReview", "Rejected"],
        ["UnderReview"]    = ["Approved", "Rejected", "Settled"],
        ["Open"]           = ["InProgress", "Closed", "Cancelled"],
        ["InProgress"]     = ["Closed", "Open"],
        ["Planned"]        = ["InProgress", "Cancelled"],
        ["Posted"]         = ["Closed"],
        ["Active"]         = ["Closed", "OnHold"],
    };

    /// <summary>
    /// Returns false when either status is null or blank, or when from has no entry in the table.
    /// For example, "draft" to "SUBMITTED" is true, while "Draft" to "Approved" is false.
    /// </summary>
    public static bool CanTransition(string? from, string? to)
    {
        if (string.IsNullOrWhiteSpace(from) || string.IsNullOrWhiteSpace(to)) return false;
        // This check comes before the table lookup, so statuses with no entry, such as Closed or
        // OnHold, still count as a valid move to themselves.
        if (string.Equals(from, to, StringComparison.OrdinalIgnoreCase)) return true;
        return Allowed.TryGetValue(from, out var next)
            && next.Any(x => string.Equals(x, to, StringComparison.OrdinalIgnoreCase));
    }
}
