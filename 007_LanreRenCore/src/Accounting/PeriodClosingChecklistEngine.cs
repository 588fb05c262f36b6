/*
 * Builds an ordered list of close-readiness checks for one fiscal period, and CanClose decides
 * from that list whether the period may close. Build runs the trial-balance report over the
 * snapshot for the period range. It adds checks from caller-supplied counts of draft journals,
 * invoices and payments. It then re-sums posted journal lines per journal id. CanClose only blocks
 * on failed items whose severity is Critical, so a failed check with lower severity is reported
 * but does not stop the close.
 */
using LanreRen.Core.Reporting;

namespace LanreRen.Core.Accounting;

/// <summary>
/// Evaluates close readiness for a fiscal period from the posted-ledger
/// report snapshot plus counts of unposted source documents. Pure engine — no
/// DB access. Adding a check = one item below.
/// </summary>
public static class PeriodClosingChecklistEngine
{
    public static IReadOnlyList<PeriodClosingCheckItem> Build(
        DateTimeOffset periodStart,
        DateTimeOffset periodEnd,
        string periodStatus,
        ReportSnapshot snapshot,
        PeriodClosingCounts counts)
    {
        var items = new List<PeriodClosingCheckItem>();

        // The status is compared ignoring case, so "closed" and "CLOSED" both count. Any other
        // value, including null, leaves this check passed.
        var periodClosed = string.Equals(periodStatus, "Closed", StringComparison.OrdinalIgnoreCase);
        items.Add(new PeriodClosingCheckItem(
            "PER-001", "closing.period.alreadyClosed",
            Passed: !periodClosed,
            Severity: periodClosed ? "Critical" : "Low",
            Detail: periodClosed ? "Period is already closed." : null));

        // Trial balance for the period: debits must equal credits (posted ledger).
        var trialBalance = ReportEngine.Run(ReportCatalog.Get("trial-balance"), snapshot,
            new ReportQuery(From: periodStart, To: periodEnd));
        // GetValueOrDefault yields 0 when the report has no "debit" or "credit" total, so a period
        // with no postings reads as balanced.
        var debit = trialBalance.Totals.GetValueOrDefault("debit");
        var credit = trialBalance.Totals.GetValueOrDefault("credit");
        // The tolerance is under one cent. For example, Debit=100.00 and Credit=99.995 passes,
        // while Debit=100.00 and Credit=99.99 gives a difference of exactly 0.01, which fails as
        // Critical.
        var balanced = Math.Abs(debit - credit) < 0.01m;
        items.Add(new PeriodClosingCheckItem(
            "ACC-TB-PER", "closing.trialBalance",
            Passed: balanced,
            Severity: balanced ? "Low" : "Critical",
            Detail: balanced ? null : $"Debit={debit:0.##} Credit={credit:0.##}"));

        items.Add(new PeriodClosingCheckItem(
            "ACC-DRAFT-JE", "closing.draftJournals",
            Passed: counts.DraftJournalsInPeriod == 0,
            Severity: counts.DraftJournalsInPeriod == 0 ? "Low" : "Critical",
            Detail: counts.DraftJournalsInPeriod == 0 ? null : $"{counts.DraftJournalsInPeriod} draft journal(s) in period."));

        // A passing draft-invoice or draft-payment check keeps Medium severity rather than Low.
        // CanClose ignores severity on passed items, so this does not affect whether closing is
        // allowed.
        items.Add(new PeriodClosingCheckItem(
            "ACC-DRAFT-INV", "closing.draftInvoices",
            Passed: counts.DraftInvoicesInPeriod == 0,
            Severity: counts.DraftInvoicesInPeriod == 0 ? "Medium" : "Critical",
            Detail: counts.DraftInvoicesInPeriod == 0 ? null : $"{counts.DraftInvoicesInPeriod} unposted invoice(s) in period."));

        // Unposted payments fail as High, not Critical, so they show up in the list but do not
        // block CanClose.
        items.Add(new PeriodClosingCheckItem(
            "ACC-DRAFT-PAY", "closing.draftPayments",
            Passed: counts.DraftPaymentsInPeriod == 0,
            Severity: counts.DraftPaymentsInPeriod == 0 ? "Medium" : "High",
            Detail: counts.DraftPaymentsInPeriod == 0 ? null : $"{counts.DraftPaymentsInPeriod} unposted payment(s) in period."));

        // Posted journal lines must self-balance at the header level.
        var journalsInPeriod = snapshot.Journals
            .Where(j => j.PostedAt >= periodStart && j.PostedAt <= periodEnd)
            .GroupBy(j => j.JournalId);
        // A journal id counts as unbalanced when its debit and credit sums differ by a cent or
        // more. Only lines whose PostedAt falls inside the inclusive range are grouped, so a
        // journal with lines outside the period is judged on its in-range lines alone.
        var unbalancedHeaders = journalsInPeriod
            .Count(g => Math.Abs(g.Sum(l => l.Debit) - g.Sum(l => l.Credit)) >= 0.01m);
        items.Add(new PeriodClosingCheckItem(
            "ACC-JE-BAL", "closing.journalsBalanced",
            Passed: unbalancedHeaders == 0,
            Severity: unbalancedHeaders == 0 ? "Low" : "Critical",
            Detail: unbalancedHeaders == 0 ? null : $"{unbalancedHeaders} unbalanced posted journal(s) in period."));

        // Items come back in a fixed order: period status, trial balance, draft journals, draft
        // invoices, draft payments, journal balance.
        return items;
    }

    /// <summary>A period may be closed only when no critical check failed.</summary>
    public static bool CanClose(IReadOnlyList<PeriodClosingCheckItem> items) =>
        items.All(i => i.Passed || !string.Equals(i.Severity, "Critical", StringComparison.OrdinalIgnoreCase));
}

/// <summary>
/// Counts of unposted source documents, supplied by the caller. Any value above zero fails its
/// matching check.
/// </summary>
public sealed record PeriodClosingCounts(
    int DraftJournalsInPeriod,
    int DraftInvoicesInPeriod,
    int DraftPaymentsInPeriod);

/// <summary>
/// One check result, where Detail stays null when the check passed. CanClose compares Severity
/// ignoring case.
/// </summary>
public sealed record PeriodClosingCheckItem(
    string Id,
    string TitleKey,
    bool Passed,
    string Severity,
    string? Detail = null);
