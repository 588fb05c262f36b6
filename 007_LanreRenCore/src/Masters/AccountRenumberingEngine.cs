/*
 * Builds a dry run of chart-of-accounts renumbering, then validates, applies and reverses it.
 * Simulate counts how often each account's codes appear in journal lines and external references.
 * It locks accounts with any references, skips non-posting ones, and proposes a trimmed local code
 * only where the local format fails the numbering policy. ValidateSimulation and the batch checks
 * gate apply and rollback. The Build*Mapping methods turn code mappings into lookup tables.
 * ApplyAccountRecords and RollbackAccountRecords change the Account objects in place.
 * SummarizeLedger and CompareReconciliation show whether ledger totals per account are unchanged
 * across the operation.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Masters;

public static class AccountRenumberingEngine
{
    /// <summary>
    /// Returns one row per account in the order Level, then SortOrder, then Code. The row's Status
    /// is "Locked", "Skipped", "Unchanged" or "Proposed", checked in that order of precedence, so
    /// an account with references is Locked even when it is non-posting or badly formatted.
    /// </summary>
    public static IReadOnlyList<AccountRenumberSimulationRow> Simulate(
        IReadOnlyCollection<Account> accounts,
        IReadOnlyCollection<string> journalAccountCodes,
        IReadOnlyDictionary<string, IReadOnlyCollection<string>> externalReferences,
        CoaNumberingPolicy? numberingPolicy = null)
    {
        numberingPolicy ??= CoaNumberingPolicy.Default;
        // Counts are built once up front so that each account is a dictionary lookup rather than a
        // scan of all journal codes.
        var journalRefs = CountReferences(journalAccountCodes);
        var externalRefs = CountExternalReferences(accounts, externalReferences);
        var rows = new List<AccountRenumberSimulationRow>();

        foreach (var account in accounts.OrderBy(a => a.Level).ThenBy(a => a.SortOrder).ThenBy(a => a.Code))
        {
            var oldCode = account.Code;
            var oldNatural = AccountNumbering.NaturalCode(account);
            // An account is matched in the journal by its full code, its natural code and its
            // local code. For example, 2 hits on the full code plus 3 on the natural code gives
            // journalCount 5.
            var journalCount = journalRefs.GetValueOrDefault(oldCode) + journalRefs.GetValueOrDefault(oldNatural)
                + (string.IsNullOrWhiteSpace(account.LocalCode) ? 0 : journalRefs.GetValueOrDefault(account.LocalCode));
            var externalCount = externalRefs.GetValueOrDefault(account.Id, 0);
            // Any single reference, journal or external, is enough to keep the existing number.
            var hasMovements = journalCount > 0 || externalCount > 0;

            string? newLocal = null;
            string? newQualified = null;
            string action;
            string status;
            string? warning = null;

            if (hasMovements)
            {
                action = "حساب له حركات — يُحتفظ بالرقم كتراثي (legacy).";
                status = "Locked";
            }
            else if (!ChartOfAccounts.IsPosting(account))
            {
                action = "حساب تجميعي — لا يُعاد ترقيمه.";
                status = "Skipped";
            }
            else
            {
                // Only posting accounts with no references reach the policy check. A format
                // failure here becomes a proposal instead of an error.
                var format = CoaNumberingEngine.ValidateLocalFormat(oldNatural, numberingPolicy);
                if (format.IsSuccess)
                {
                    action = "الرقم المحلي متوافق مع سياسة الترقيم.";
                    status = "Unchanged";
                }
                else
                {
                    // The proposed local code is the natural code with surrounding whitespace
                    // removed. It keeps the company and branch parsed from the current code; if
                    // parsing fails, the defaults "CO" and "HQ" are used.
                    newLocal = oldNatural.Trim();
                    newQualified = AccountNumbering.Qualify(
                        ExtractCompanyCode(account.Code),
                        ExtractBranchCode(account.Code),
                        newLocal);
                    action = "تطبيع صيغة الرقم المحلي فقط — بدون تغيير الحسابات ذات الحركة.";
                    status = "Proposed";
                    // The policy's failure message is kept on the row so the caller can see why a
                    // proposal was made.
                    warning = format.Error?.Message;
                }
            }

            rows.Add(new AccountRenumberSimulationRow(
                account.Id,
                oldCode,
                oldNatural,
                account.LocalName ?? account.Name,
                newQualified,
                newLocal,
                action,
                journalCount,
                externalCount,
                0m,
                status,
                warning));
        }

        return rows;
    }

    /// <summary>
    /// Fails when two proposals share a new code, ignoring case, or when a proposal reuses a code
    /// kept by another row. It also fails when any row has status "Error". All messages are joined
    /// into one VALIDATION failure.
    /// </summary>
    public static Result ValidateSimulation(IReadOnlyList<AccountRenumberSimulationRow> rows)
    {
        var errors = new List<string>();
        // Only rows with status "Proposed" and a non-blank new code are checked for collisions.
        // Locked, Skipped and Unchanged rows keep their codes, so a proposal may not take one.
        var proposed = rows.Where(r => r.Status == "Proposed" && !string.IsNullOrWhiteSpace(r.NewCode)).ToList();
        var kept = rows.Where(r => r.Status != "Proposed").Select(r => r.OldCode).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // A group is flagged if it holds more than one proposal, or if it holds a single proposal
        // whose code is already kept.
        var duplicates = proposed.GroupBy(r => r.NewCode!, StringComparer.OrdinalIgnoreCase).Where(g => g.Count() > 1 || kept.Contains(g.Key)).ToList();
        if (duplicates.Count > 0)
        {
            errors.Add("أكواد جديدة مكررة في المحاكاة.");
        }

        if (rows.Any(r => r.Status == "Error"))
        {
            errors.Add("توجد صفوف بخطأ في المحاكاة.");
        }

        return errors.Count == 0
            ? Result.Ok()
            : Result.Fail("VALIDATION", string.Join(" ", errors));
    }

    /// <summary>
    /// Blank codes are ignored and keys are compared without case. For example, ["1100", "1100",
    /// "x"] gives {"1100": 2, "x": 1}.
    /// </summary>
    private static Dictionary<string, int> CountReferences(IReadOnlyCollection<string> codes)
    {
        var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (var code in codes.Where(c => !string.IsNullOrWhiteSpace(c)))
        {
            counts[code] = counts.GetValueOrDefault(code) + 1;
        }

        return counts;
    }

    /// <summary>
    /// The keys of the externalReferences dictionary are not used; only the codes in each
    /// collection are counted. Each code is resolved to an account through any of that account's
    /// three code forms.
    /// </summary>
    private static Dictionary<Guid, int> CountExternalReferences(
        IReadOnlyCollection<Account> accounts,
        IReadOnlyDictionary<string, IReadOnlyCollection<string>> externalReferences)
    {
        // When two accounts share a code form, the account listed first in accounts wins, and the
        // other never receives that reference.
        var byCode = accounts
            .SelectMany(a =>
                new[] { a.Code, a.LocalCode, AccountNumbering.NaturalCode(a) }
                    .Where(c => !string.IsNullOrWhiteSpace(c))
                    .Select(c => (Code: c!, Id: a.Id)))
            .GroupBy(x => x.Code, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First().Id, StringComparer.OrdinalIgnoreCase);

        var counts = new Dictionary<Guid, int>();
        foreach (var (_, codes) in externalReferences)
        {
            foreach (var code in codes.Where(c => !string.IsNullOrWhiteSpace(c)))
            {
                if (byCode.TryGetValue(code, out var id))
                {
                    counts[id] = counts.GetValueOrDefault(id) + 1;
                }
            }
        }

        return counts;
    }

    private static string ExtractCompanyCode(string qualifiedCode)
    {
        return AccountNumbering.TryParse(qualifiedCode, out var co, out _, out _) ? co : "CO";
    }

    private static string ExtractBranchCode(string qualifiedCode)
    {
        return AccountNumbering.TryParse(qualifiedCode, out _, out var br, out _) ? br : "HQ";
    }

    public sealed record RenumberLedgerLine(string AccountCode, decimal Debit, decimal Credit);

    public sealed record RenumberAccountBalance(Guid AccountId, decimal Debit, decimal Credit)
    {
        public decimal Net => Debit - Credit;
    }

    public sealed record RenumberReconciliationSnapshot(
        decimal TotalDebit,
        decimal TotalCredit,
        IReadOnlyList<RenumberAccountBalance> ByAccount);

    public sealed record RenumberReconciliationReport(
        RenumberReconciliationSnapshot Before,
        RenumberReconciliationSnapshot After,
        bool Balanced);

    /// <summary>
    /// Every line adds to the grand totals. Only lines whose code resolves to an account also add
    /// to the per-account balances, so those balances can sum to less than the totals.
    /// </summary>
    public static RenumberReconciliationSnapshot SummarizeLedger(
        IReadOnlyCollection<Account> accounts,
        IReadOnlyCollection<RenumberLedgerLine> lines)
    {
        var byAccount = new Dictionary<Guid, RenumberAccountBalance>();
        decimal totalDebit = 0m;
        decimal totalCredit = 0m;

        foreach (var line in lines)
        {
            totalDebit += line.Debit;
            totalCredit += line.Credit;
            // A linear search over accounts for each line, so the cost grows with lines times
            // accounts.
            var accountId = ResolveAccountId(accounts, line.AccountCode);
            if (accountId is null)
            {
                continue;
            }

            // Records are immutable, so a running balance is replaced with a new record instead of
            // being updated.
            if (byAccount.TryGetValue(accountId.Value, out var existing))
            {
                byAccount[accountId.Value] = new RenumberAccountBalance(
                    accountId.Value,
                    existing.Debit + line.Debit,
                    existing.Credit + line.Credit);
            }
            else
            {
                byAccount[accountId.Value] = new RenumberAccountBalance(accountId.Value, line.Debit, line.Credit);
            }
        }

        // Rows are sorted by AccountId so that two snapshots list accounts in the same order.
        return new RenumberReconciliationSnapshot(
            totalDebit,
            totalCredit,
            byAccount.Values.OrderBy(v => v.AccountId).ToList());
    }

    /// <summary>
    /// Balanced is true only when grand debit and credit totals match and every account has the
    /// same debit and credit in both snapshots. Totals are checked first because the per-account
    /// pass is skipped if they differ.
    /// </summary>
    public static RenumberReconciliationReport CompareReconciliation(
        RenumberReconciliationSnapshot before,
        RenumberReconciliationSnapshot after)
    {
        var balanced = before.TotalDebit == after.TotalDebit && before.TotalCredit == after.TotalCredit;
        if (balanced)
        {
            // ToDictionary throws if the before snapshot repeats an AccountId. SummarizeLedger
            // never produces repeats because it groups by id.
            var beforeMap = before.ByAccount.ToDictionary(x => x.AccountId);
            // The check walks the after rows, and the row counts must match, so an account that
            // appears only in the before snapshot is also detected.
            foreach (var afterRow in after.ByAccount)
            {
                if (!beforeMap.TryGetValue(afterRow.AccountId, out var beforeRow))
                {
                    balanced = false;
                    break;
                }

                if (beforeRow.Debit != afterRow.Debit || beforeRow.Credit != afterRow.Credit)
                {
                    balanced = false;
                    break;
                }
            }

            if (balanced && before.ByAccount.Count != after.ByAccount.Count)
            {
                balanced = false;
            }
        }

        return new RenumberReconciliationReport(before, after, balanced);
    }

    /// <summary>
    /// Apply needs a batch whose status is "Validated", ignoring case, and at least one mapping
    /// with status "Simulated". The first failing check is returned.
    /// </summary>
    public static Result ValidateBatchForApply(AccountRenumberBatch batch, IReadOnlyList<AccountCodeMapping> mappings)
    {
        if (!string.Equals(batch.Status, "Validated", StringComparison.OrdinalIgnoreCase))
        {
            return Result.Fail("VALIDATION", "الدفعة يجب أن تكون في حالة Validated قبل التطبيق.");
        }

        var proposed = mappings.Where(m => string.Equals(m.Status, "Simulated", StringComparison.OrdinalIgnoreCase)).ToList();
        if (proposed.Count == 0)
        {
            return Result.Fail("VALIDATION", "لا توجد حسابات مقترحة للتطبيق في هذه الدفعة.");
        }

        return Result.Ok();
    }

    /// <summary>
    /// Rollback needs an "Applied" batch with at least one "Applied" mapping, both compared without
    /// case.
    /// </summary>
    public static Result ValidateBatchForRollback(AccountRenumberBatch batch, IReadOnlyList<AccountCodeMapping> mappings)
    {
        if (!string.Equals(batch.Status, "Applied", StringComparison.OrdinalIgnoreCase))
        {
            return Result.Fail("VALIDATION", "يمكن التراجع فقط عن دفعة مطبّقة.");
        }

        if (!mappings.Any(m => string.Equals(m.Status, "Applied", StringComparison.OrdinalIgnoreCase)))
        {
            return Result.Fail("VALIDATION", "لا توجد mappings مطبّقة للتراجع.");
        }

        return Result.Ok();
    }

    /// <summary>
    /// Maps every known alias of each account's old code to its new code, so references stored in
    /// any code form can be rewritten. Mappings are processed in order, and a later mapping
    /// overwrites an earlier one for the same alias.
    /// </summary>
    public static Dictionary<string, string> BuildForwardMapping(
        IReadOnlyCollection<Account> accounts,
        IReadOnlyList<AccountCodeMapping> mappings)
    {
        var forward = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var row in mappings)
        {
            if (string.IsNullOrWhiteSpace(row.OldAccountCode) || string.IsNullOrWhiteSpace(row.NewAccountCode))
            {
                continue;
            }

            var account = accounts.FirstOrDefault(a => a.Id == row.OldAccountId);
            // With no matching account, the alias forms cannot be worked out, so only the literal
            // old code is mapped.
            if (account is null)
            {
                forward[row.OldAccountCode] = row.NewAccountCode;
                continue;
            }

            RegisterAliases(forward, account, row.OldAccountCode, row.NewAccountCode);
        }

        return forward;
    }

    /// <summary>
    /// Maps new codes back to old codes, skipping rows where either code is blank. ToDictionary
    /// throws if two mappings share a new code, ignoring case.
    /// </summary>
    public static Dictionary<string, string> BuildReverseMapping(IReadOnlyList<AccountCodeMapping> mappings)
    {
        return mappings
            .Where(m => !string.IsNullOrWhiteSpace(m.OldAccountCode) && !string.IsNullOrWhiteSpace(m.NewAccountCode))
            .ToDictionary(m => m.NewAccountCode, m => m.OldAccountCode, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Changes the given Account objects in place and returns audit entries in the form
    /// "COA:old-&gt;new". A "COA_LOCAL:" entry is added only when the local code changes. Mappings
    /// whose account is not found are skipped without an entry.
    /// </summary>
    public static List<string> ApplyAccountRecords(
        IReadOnlyCollection<Account> accounts,
        IReadOnlyList<AccountCodeMapping> mappings,
        IReadOnlyList<AccountRenumberSimulationRow> simulationRows)
    {
        var affected = new List<string>();
        // Keyed by AccountId; ToDictionary throws if the simulation rows repeat an account.
        var rowMap = simulationRows.ToDictionary(r => r.AccountId);
        foreach (var mapping in mappings)
        {
            var account = accounts.FirstOrDefault(a => a.Id == mapping.OldAccountId);
            if (account is null)
            {
                continue;
            }

            var oldCode = account.Code;
            var oldLocal = account.LocalCode;
            account.Code = mapping.NewAccountCode;
            // The local code comes from the simulation's proposal first, then from the local part
            // of the parsed new code. If neither gives one, the existing local code is left as it
            // is.
            if (rowMap.TryGetValue(account.Id, out var sim) && !string.IsNullOrWhiteSpace(sim.NewLocalCode))
            {
                account.LocalCode = sim.NewLocalCode;
            }
            else if (AccountNumbering.TryParse(mapping.NewAccountCode, out _, out _, out var local))
            {
                account.LocalCode = local;
            }

            affected.Add($"COA:{oldCode}->{account.Code}");
            if (!string.Equals(oldLocal, account.LocalCode, StringComparison.OrdinalIgnoreCase))
            {
                affected.Add($"COA_LOCAL:{oldLocal}->{account.LocalCode}");
            }
        }

        return affected;
    }

    /// <summary>
    /// Mirror of ApplyAccountRecords. It restores the old code and takes the local code from the
    /// simulation row's OldLocalCode, which Simulate filled with the natural code. Only the code
    /// change is recorded, as "ROLLBACK_COA:".
    /// </summary>
    public static List<string> RollbackAccountRecords(
        IReadOnlyCollection<Account> accounts,
        IReadOnlyList<AccountCodeMapping> mappings,
        IReadOnlyList<AccountRenumberSimulationRow> simulationRows)
    {
        var affected = new List<string>();
        var rowMap = simulationRows.ToDictionary(r => r.AccountId);
        foreach (var mapping in mappings)
        {
            var account = accounts.FirstOrDefault(a => a.Id == mapping.OldAccountId);
            if (account is null)
            {
                continue;
            }

            var oldCode = account.Code;
            account.Code = mapping.OldAccountCode;
            if (rowMap.TryGetValue(account.Id, out var sim) && !string.IsNullOrWhiteSpace(sim.OldLocalCode))
            {
                account.LocalCode = sim.OldLocalCode;
            }
            else if (AccountNumbering.TryParse(mapping.OldAccountCode, out _, out _, out var local))
            {
                account.LocalCode = local;
            }

            affected.Add($"ROLLBACK_COA:{oldCode}->{account.Code}");
        }

        return affected;
    }

    /// <summary>
    /// Returns the first account whose full, local or natural code equals the given code, or whose
    /// natural code equals the local part of the code, all compared without case. Returns null for
    /// blank codes.
    /// </summary>
    private static Guid? ResolveAccountId(IReadOnlyCollection<Account> accounts, string code)
    {
        if (string.IsNullOrWhiteSpace(code))
        {
            return null;
        }

        return accounts.FirstOrDefault(a =>
            string.Equals(a.Code, code, StringComparison.OrdinalIgnoreCase)
            || string.Equals(a.LocalCode, code, StringComparison.OrdinalIgnoreCase)
            || string.Equals(AccountNumbering.NaturalCode(a), code, StringComparison.OrdinalIgnoreCase)
            || string.Equals(AccountNumbering.LocalOf(code), AccountNumbering.NaturalCode(a), StringComparison.OrdinalIgnoreCase))?.Id;
    }

    /// <summary>
    /// Skips an alias equal to the new code, so no code is mapped onto itself.
    /// </summary>
    private static void RegisterAliases(IDictionary<string, string> mapping, Account account, string oldCode, string newCode)
    {
        foreach (var alias in EnumerateAliases(account, oldCode))
        {
            if (!string.Equals(alias, newCode, StringComparison.OrdinalIgnoreCase))
            {
                mapping[alias] = newCode;
            }
        }
    }

    /// <summary>
    /// Yields lazily and may repeat a value. A repeat is harmless because RegisterAliases writes
    /// the same target again.
    /// </summary>
    private static IEnumerable<string> EnumerateAliases(Account account, string oldCode)
    {
        yield return oldCode;
        if (!string.IsNullOrWhiteSpace(account.LocalCode))
        {
            yield return account.LocalCode!;
        }

        var natural = AccountNumbering.NaturalCode(account);
        if (!string.IsNullOrWhiteSpace(natural))
        {
            yield return natural!;
        }

        var local = AccountNumbering.LocalOf(oldCode);
        if (!string.IsNullOrWhiteSpace(local))
        {
            yield return local!;
        }
    }
}
