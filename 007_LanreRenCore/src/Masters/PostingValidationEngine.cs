/*
 * Checks a journal before posting, in a fixed order. The distinct non-blank account codes must
 * pass the chart-of-accounts check, and the period must be open. Only when segment definitions are
 * given must each line's resolved segment values form a valid combination. The first failure is
 * returned and later checks are skipped.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Masters;

public static class PostingValidationEngine
{
    /// <summary>التحقق من المؤشرات قبل الترحيل.</summary>
    public static Result ValidateJournalPost(
        IReadOnlyCollection<LineDimensions> lines,
        IReadOnlyCollection<Account> accounts,
        bool periodOpen,
        IReadOnlyList<CoaSegmentDefinition>? segments = null,
        string? companyCode = null,
        string? branchCode = null,
        string? activityCode = null)
    {
        var codesVal = ChartOfAccounts.ValidatePosting(
            lines.Select(l => l.AccountCode).Where(c => !string.IsNullOrWhiteSpace(c)).Distinct().ToList(),
            accounts);
        if (!codesVal.IsSuccess)
        {
            return codesVal;
        }

        if (!periodOpen)
        {
            return Result.Fail("VALIDATION", "الفترة المالية مغلقة — لا يمكن الترحيل.");
        }

        if (segments is null || segments.Count == 0)
        {
            return Result.Ok();
        }

        // A missing company or branch defaults to "01". Activity defaults to "00" only when null,
        // so a blank activity string passes through as it is.
        companyCode = string.IsNullOrWhiteSpace(companyCode) ? "01" : companyCode.Trim();
        branchCode = string.IsNullOrWhiteSpace(branchCode) ? "01" : branchCode.Trim();
        activityCode ??= "00";
        // Repeated account ids keep the first account, so building the dictionary does not throw
        // on duplicates.
        var byId = accounts.GroupBy(a => a.Id).ToDictionary(g => g.Key, g => g.First());

        foreach (var line in lines)
        {
            var account = JournalLineAccountResolver.Resolve(accounts, line.AccountCode);
            if (account is null)
            {
                // A line whose code matches no account is skipped here rather than failing the
                // post.
                continue;
            }

            var resolved = CoaSegmentEngine.ValuesForAccount(
                account,
                companyCode,
                branchCode,
                activityCode,
                line.CostCenter,
                line.Project,
                null, null, null, null, null,
                segments,
                byId);

            var segmentVal = CoaSegmentEngine.ValidateCombination(segments, resolved);
            if (!segmentVal.IsSuccess)
            {
                return segmentVal;
            }
        }

        return Result.Ok();
    }

    public sealed record LineDimensions(
        string AccountCode,
        string? CostCenter,
        string? Project);
}
