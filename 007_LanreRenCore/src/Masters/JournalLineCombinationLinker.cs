using System.Collections.Generic;

namespace LanreRen.Core.Masters;

/// <summary>
/// Resolves a <see cref="LineCombination"/> for posted journal lines
/// using CoA segment rules (account, project, cost center).
/// Deterministic — same inputs always produce the same combination code.
/// </summary>
public static class JournalLineCombinationLinker
{
    /// <summary>
    /// Builds a deterministic combination code for a journal line.
    /// Returns <c>null</c> when segments are empty (CoA not yet configured) or the combination is invalid.
    /// </summary>
    public static LineCombination? ResolveForLine(
        Account account,
        string? costCenter,
        string? project,
        IReadOnlyList<CoaSegmentDefinition> segments,
        string companyCode,
        string? branchCode,
        string? activityCode,
        IReadOnlyDictionary<Guid, Account>? accountsById = null)
    {
        // With no segments there is nothing to build, so the method returns null rather than a
        // partial code.
        if (segments.Count == 0) return null;

        // The five nulls leave the remaining segment values unset. Only account, company, branch,
        // activity, cost centre and project feed the combination.
        var values = CoaSegmentEngine.ValuesForAccount(
            account, companyCode, branchCode, activityCode,
            costCenter, project,
            null, null, null, null, null,
            segments, accountsById);

        var validation = CoaSegmentEngine.ValidateCombination(segments, values);
        // Combinations that fail segment validation produce no link, not an error.
        if (!validation.IsSuccess) return null;

        var code = CoaSegmentEngine.BuildCombinationCode(segments, values, null);
        // A blank code is treated the same as an invalid combination.
        if (string.IsNullOrWhiteSpace(code)) return null;

        // The label prefers the account's local name and falls back to Name.
        var displayLabel = code + " — " + (account.LocalName ?? account.Name);

        return new LineCombination(code, values, displayLabel);
    }

    public sealed record LineCombination(
        string CombinationCode,
        IReadOnlyDictionary<string, string> SegmentValues,
        string DisplayLabel);
}
