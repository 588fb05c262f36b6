/*
 * Totals posted journal lines into debit, credit and net amounts for each account and analysis
 * combination. Optional filters narrow the lines first. The remaining lines are grouped on account
 * code plus trimmed combination, cost center and project values. The result is sorted by account,
 * then by combination.
 */
namespace LanreRen.Core.Masters;

public sealed record CombinationBalanceRow(
    string AccountCode, string? CombinationCode, string? CostCenter, string? Project,
    decimal Debit, decimal Credit, decimal Net, int LineCount);

public static class CombinationBalanceEngine
{
    public static IReadOnlyList<CombinationBalanceRow> Compute(
        IReadOnlyList<PostedLine> lines,
        DateTimeOffset? from,
        DateTimeOffset? to,
        string? accountFrom,
        string? accountTo,
        string? combinationCode,
        string? costCenter,
        string? project,
        bool includeZero = false)
    {
        // Both date bounds are inclusive and a null bound leaves that side open; the chained
        // filters are lazy and run only when ToList enumerates them.
        IEnumerable<PostedLine> q = lines.Where(l =>
            (from == null || l.PostedAt >= from) &&
            (to == null || l.PostedAt <= to));

        // Account bounds compare strings, not numbers: with from "1000" and to "2000", both "1500"
        // and "10000" pass, because "10000" sorts before "2000".
        if (!string.IsNullOrWhiteSpace(accountFrom))
            q = q.Where(l => string.Compare(l.AccountCode, accountFrom.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
        if (!string.IsNullOrWhiteSpace(accountTo))
            q = q.Where(l => string.Compare(l.AccountCode, accountTo.Trim(), StringComparison.OrdinalIgnoreCase) <= 0);

        // A combination code matches when it contains the filter text, while cost center and
        // project further down need an exact match, ignoring case.
        if (!string.IsNullOrWhiteSpace(combinationCode))
        {
            var needle = combinationCode.Trim();
            q = q.Where(l => !string.IsNullOrWhiteSpace(l.CombinationCode)
                             && l.CombinationCode!.Contains(needle, StringComparison.OrdinalIgnoreCase));
        }
        if (!string.IsNullOrWhiteSpace(costCenter))
        {
            var cc = costCenter.Trim();
            q = q.Where(l => !string.IsNullOrWhiteSpace(l.CostCenter)
                             && l.CostCenter!.Equals(cc, StringComparison.OrdinalIgnoreCase));
        }
        if (!string.IsNullOrWhiteSpace(project))
        {
            var prj = project.Trim();
            q = q.Where(l => !string.IsNullOrWhiteSpace(l.Project)
                             && l.Project!.Equals(prj, StringComparison.OrdinalIgnoreCase));
        }

        // Blank segment values become null, so blank and missing values share one group; the
        // account code is grouped as stored, with case-sensitive equality.
        return q
            .GroupBy(l => (
                l.AccountCode,
                Combo: string.IsNullOrWhiteSpace(l.CombinationCode) ? (string?)null : l.CombinationCode!.Trim(),
                Cc: string.IsNullOrWhiteSpace(l.CostCenter) ? (string?)null : l.CostCenter!.Trim(),
                Prj: string.IsNullOrWhiteSpace(l.Project) ? (string?)null : l.Project!.Trim()))
            .Select(g =>
            {
                var debit = g.Sum(x => x.Debit);
                var credit = g.Sum(x => x.Credit);
                // Net is debit minus credit; when includeZero is false a row is dropped only if
                // both totals are zero, so a row with debit 100 and credit 100 is kept with net 0.
                return new CombinationBalanceRow(
                    g.Key.AccountCode,
                    g.Key.Combo,
                    g.Key.Cc,
                    g.Key.Prj,
                    debit,
                    credit,
                    debit - credit,
                    g.Count());
            })
            .Where(r => includeZero || r.Debit != 0m || r.Credit != 0m)
            .OrderBy(r => r.AccountCode, StringComparer.OrdinalIgnoreCase)
            .ThenBy(r => r.CombinationCode, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }
}
