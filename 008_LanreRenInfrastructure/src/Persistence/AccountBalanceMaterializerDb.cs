/*
 * Keeps per-account monthly balance rows in step with posted journals, either one journal at a
 * time or by a full rebuild. ApplyJournalAsync folds one journal's lines into existing or newly
 * added rows and leaves saving to its caller. RebuildAsync deletes a company's rows, rebuilds them
 * from the posted journals in scope and saves once. Both resolve each line's account the same way
 * and group amounts by account, branch and the year and month of PostedAt.
 */
using LanreRen.Accounting;
using LanreRen.BuildingBlocks;
using LanreRen.Core.Masters;
using LanreRen.Core.Security;
using Microsoft.EntityFrameworkCore;
namespace LanreRen.Infrastructure.Persistence
{
    public static class AccountBalanceMaterializerDb
    {
        public static async Task ApplyJournalAsync(LanreRenDbContext db, JournalEntry journal, IReadOnlyCollection<Account> accounts, IClock clock, CancellationToken ct)
        {
            // Journals in any other status change nothing; the match ignores case, so "posted"
            // also counts.
            if (!string.Equals(journal.Status, "Posted", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            // Built once per journal so that lines carrying only an account code can be mapped to
            // an account id.
            Dictionary<string, Guid> codeIndex = AccountBalanceEngine.BuildCodeIndex(accounts);
            // The period is the plain calendar year and month of PostedAt, so a journal posted in
            // month 12 lands in the FiscalMonth 12 row with no fiscal-year offset.
            int fiscalYear = journal.PostedAt.Year;
            int fiscalMonth = journal.PostedAt.Month;
            DateTimeOffset now = clock.UtcNow;
            foreach (JournalLine line in journal.Lines)
            {
                Guid accountId;
                if (line.AccountId.HasValue)
                {
                    accountId = line.AccountId.GetValueOrDefault();
                }
                else if (!codeIndex.TryGetValue(line.AccountCode.Trim(), out accountId))
                {
                    continue;
                }
                // Two lines of the same journal on one account therefore share a row: the first
                // adds it, and the second finds it locally and adds its own amounts to it.
                AccountPeriodBalance accountPeriodBalance = db.AccountPeriodBalances.Local.FirstOrDefault(b => b.CompanyId == journal.CompanyId && b.AccountId == accountId && b.FiscalYear == fiscalYear && b.FiscalMonth == fiscalMonth && b.BranchId == journal.BranchId)
                                                            ?? await (from b in db.AccountPeriodBalances
                                                                   where b.CompanyId == journal.CompanyId && b.AccountId == accountId && b.FiscalYear == fiscalYear && b.FiscalMonth == fiscalMonth && b.BranchId == journal.BranchId
                                                                   select b).FirstOrDefaultAsync(ct);
                // New rows are only added to the context; the caller must save, and rows added
                // earlier but not yet saved are found in the context's local cache.
                if (accountPeriodBalance == null)
                {
                    accountPeriodBalance = AccountBalanceMaterializer.NewRow(journal.TenantId, journal.CompanyId, journal.BranchId, accountId, fiscalYear, fiscalMonth, now);
                    db.AccountPeriodBalances.Add(accountPeriodBalance);
                }
                // Debit and credit reach the row through ApplyLine, stamped with the single
                // timestamp read before the loop.
                AccountBalanceMaterializer.ApplyLine(accountPeriodBalance, line.Debit, line.Credit, now);
            }
        }
        public static async Task<int> RebuildAsync(LanreRenDbContext db, TenantContext tenant, IClock clock, CancellationToken ct)
        {
            // Without a selected company there is nothing to rebuild, and 0 is returned as the row
            // count.
            if (!tenant.CompanyId.HasValue)
            {
                return 0;
            }
            Guid companyId = tenant.CompanyId.Value;
            // Existing rows are only marked for deletion here; they leave the database in the same
            // SaveChangesAsync that inserts the new ones.
            db.AccountPeriodBalances.RemoveRange(await db.AccountPeriodBalances.Where((AccountPeriodBalance b) => b.CompanyId == companyId).ToListAsync(ct));
            List<Account> accounts = await db.Accounts.AsNoTracking().Where((Account a) => a.CompanyId == companyId).ToListAsync(ct);
            Dictionary<string, Guid> codeIndex = AccountBalanceEngine.BuildCodeIndex(accounts);
            // Ids of posted journals are fetched first, narrowed by DataScope.ApplyBooks for this
            // tenant; the journals are then reloaded with their lines by those ids.
            List<Guid> journalIds = await DataScope.ApplyBooks(db.JournalEntries.AsNoTracking(), tenant, (JournalEntry j) => j.CompanyId, (JournalEntry j) => j.BranchId)
                                                   .Where(j => j.Status == "Posted")
                                                   .Select(j => j.Id)
                                                   .ToListAsync(ct);
            List<JournalEntry> journals = await (from j in db.JournalEntries.AsNoTracking().Include(j => j.Lines)
                                                 where journalIds.Contains(j.Id)
                                                 select j).ToListAsync(ct);
            // One row per account, year, month and branch: three posted lines on one account and
            // branch in the same month add into a single row, while a line in the next month opens
            // a second row.
            Dictionary<(Guid, int, int, Guid?), AccountPeriodBalance> buckets = new Dictionary<(Guid, int, int, Guid?), AccountPeriodBalance>();
            foreach (JournalEntry item in journals)
            {
                foreach (JournalLine line in item.Lines)
                {
                    // As in ApplyJournalAsync, an explicit AccountId wins over the account code;
                    // lines whose code has no match add nothing.
                    Guid accountId;
                    if (line.AccountId.HasValue)
                    {
                        accountId = line.AccountId.GetValueOrDefault();
                    }
                    else if (!codeIndex.TryGetValue(line.AccountCode.Trim(), out accountId))
                    {
                        continue;
                    }
                    int year = item.PostedAt.Year;
                    int month = item.PostedAt.Month;
                    var key = (accountId, year, month, item.BranchId);
                    if (!buckets.TryGetValue(key, out var row))
                    {
                        row = AccountBalanceMaterializer.NewRow(item.TenantId, item.CompanyId, item.BranchId, accountId, year, month, clock.UtcNow);
                        buckets[key] = row;
                    }
                    AccountBalanceMaterializer.ApplyLine(row, line.Debit, line.Credit, clock.UtcNow);
                }
            }
            foreach (AccountPeriodBalance bucket in buckets.Values)
            {
                db.AccountPeriodBalances.Add(bucket);
            }
            await db.SaveChangesAsync(ct);
            // The count is of balance rows created, not of journals or lines processed.
            return buckets.Count;
        }
    }
}
