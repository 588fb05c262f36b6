namespace LanreRen.Core.Masters;

/// <summary>
/// AİB (AccountPeriodBalance) materiyalize katmanı: periyot satırlarından
/// AccountBalanceSnapshot üretir (raporlar).
/// </summary>
public static class AccountBalanceMaterializer
{
    /// <summary>
    /// Bir defter satırının AİB artımlarını uygular: dönem borç/alacağı büyür,
    /// LineCount bir artar ve son güncelleme zamanı yazılır.
    /// </summary>
    public static void ApplyLine(AccountPeriodBalance row, decimal debit, decimal credit, DateTimeOffset updatedAt)
    {
        // Amounts are added as given. The row itself holds no opening balance; opening is rebuilt
        // from earlier months by the engine.
        row.PeriodDebit += debit;
        row.PeriodCredit += credit;
        row.LineCount++;
        row.LastUpdatedAt = updatedAt;
    }

    /// <summary>
    /// (hesap, yıl, ay) anahtarı için boş AİB satırı üretir.
    /// </summary>
    public static AccountPeriodBalance NewRow(
        Guid tenantId, Guid companyId, Guid? branchId, Guid accountId, int fiscalYear, int fiscalMonth, DateTimeOffset updatedAt) =>
        new()
        {
            Id = Guid.NewGuid(),
            TenantId = tenantId,
            CompanyId = companyId,
            BranchId = branchId,
            AccountId = accountId,
            FiscalYear = fiscalYear,
            FiscalMonth = fiscalMonth,
            LastUpdatedAt = updatedAt,
        };

    /// <summary>
    /// AİB satırlarından mizan özeti üretir: her satırın dönem borç/alacağı ayın 15'inde tarihli
    /// sentetik defter olayına çevrilip AccountBalanceEngine ile hesaplanır. Hesap planında
    /// olmayan AccountId sessizce atlanır.
    /// </summary>
    public static IReadOnlyList<AccountBalanceSnapshot> ComputeFromMaterialized(
        IReadOnlyCollection<Account> accounts,
        IReadOnlyCollection<AccountPeriodBalance> rows,
        DateTimeOffset? from,
        DateTimeOffset? to,
        bool includeZero = false)
    {
        var lines = new List<PostedLine>();

        foreach (var row in rows)
        {
            var account = accounts.FirstOrDefault(a => a.Id == row.AccountId);
            if (account is null)
            {
                continue;
            }

            // Each month's totals are dated the 15th at UTC midnight. A from date after that day
            // places the whole month in opening, and a to date before it leaves the whole month
            // out of the period. For example, from on March 16 moves all of March into opening.
            var at = new DateTimeOffset(row.FiscalYear, row.FiscalMonth, 15, 0, 0, 0, TimeSpan.Zero);

            // Only positive totals become lines. Zero or negative totals are not carried over, so
            // a month with neither is not counted as movement.
            if (row.PeriodDebit > 0m)
            {
                // The account's Code is used so that the engine's code index resolves the line
                // back to this account.
                lines.Add(new PostedLine(account.Code, row.PeriodDebit, 0m, at));
            }

            if (row.PeriodCredit > 0m)
            {
                lines.Add(new PostedLine(account.Code, 0m, row.PeriodCredit, at));
            }
        }

        // No project or cost center is passed, so the dimension filter is off. Monthly rows carry
        // no dimensions to filter on.
        return AccountBalanceEngine.Compute(accounts, lines, from, to, includeZero: includeZero);
    }
}
