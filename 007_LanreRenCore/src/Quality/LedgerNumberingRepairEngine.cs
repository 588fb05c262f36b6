/*
 * Audits and repairs chart-of-accounts codes and journal numbers held in memory, without a
 * database. Scan lazily yields issues for account codes that are unqualified or stale for the
 * current company and branch, for journal numbers outside the JOURNAL-year-sequence form, for
 * duplicate numbers and for per-year counters behind the highest number in use. The account reset
 * runs in a fixed order: PlanCoaNumberingReset builds rows, ValidateCoaRenumberPlan rejects
 * duplicate new codes, and ApplyCoaNumberingReset changes the accounts and returns an
 * alias-to-new-code map. ApplyAccountCodeMapping then uses that map to rewrite stored references.
 * PlanJournalRenumber chooses fresh numbers, and PlannedSequenceSync derives the per-year counters
 * from them.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Masters;

namespace LanreRen.Core.Quality;

public sealed record LedgerMaintenanceReport(
    string CompanyCode,
    string BranchCode,
    int AccountsChecked,
    int JournalsChecked,
    IReadOnlyList<LedgerMaintenanceIssue> Issues,
    IReadOnlyList<string> FixesApplied)
{
    /// <summary>
    /// Severity is matched exactly and case-sensitively, so only the strings "High" and "Critical"
    /// block.
    /// </summary>
    public bool HasBlockingIssues => Issues.Any(static i => i.Severity is "High" or "Critical");
    public int TotalIssues => Issues.Count;
}

public sealed record CoaRenumberPlanSummary(
    string CompanyCode,
    string BranchCode,
    CoaNumberingPolicy Policy,
    bool ReferencesLocked,
    IReadOnlyList<CoaRenumberPlanRow> Plan)
{
    /// <summary>
    /// PlanCoaNumberingReset never emits "Unchanged" rows, so for its plans this is true whenever
    /// the plan has any row at all.
    /// </summary>
    public bool NeedsChange => Plan.Any(static r => r.Action is "Change" or "SyncLocal");
}

/// <summary>محرك مستقل لتدقيق وإصلاح تكامل الترقيم — قابل للاختبار دون قاعدة بيانات.</summary>
public static class LedgerNumberingRepairEngine
{
    /// <summary>
    /// Used as the entity code on sequence-drift issues, where the entity id is the year.
    /// </summary>
    public const string DocTypeJournal = "accounting.journal";

    /// <summary>
    /// This is an iterator, so nothing runs until it is enumerated, and each enumeration re-reads
    /// the collections. journalSequenceByYear holds the stored counter per UTC posting year. One
    /// account or journal can yield several issues.
    /// </summary>
    public static IEnumerable<LedgerMaintenanceIssue> Scan(
        string companyCode,
        string branchCode,
        IReadOnlyCollection<Account> accounts,
        IReadOnlyCollection<LedgerJournalSnapshot> journals,
        IReadOnlyDictionary<int, int> journalSequenceByYear)
    {
        foreach (var account in accounts)
        {
            // A code that does not parse as company/branch/local is unqualified. Such an account
            // usually also gets COA_NUMBERING_STALE below.
            if (!AccountNumbering.TryParse(account.Code, out _, out _, out _))
                yield return Issue("coa", "UNQUALIFIED_ACCOUNT_CODE", "High", account.Id.ToString(), account.Code,
                    "حساب بترقيم قديم غير مؤهل: " + account.Code,
                    "أعد تأهيل الرمز بصيغة شركة/فرع/محلي.", true);

            var natural = AccountNumbering.NaturalCode(account);
            // Falls back to the local part of Code when the account has no natural code.
            if (string.IsNullOrWhiteSpace(natural)) natural = AccountNumbering.LocalOf(account.Code);
            // The issue needs both the local part of Code and LocalCode to differ from natural.
            // When natural came from the fallback it equals LocalOf(Code), so this can only fire
            // when NaturalCode returned a value.
            if (!string.IsNullOrWhiteSpace(natural) &&
                !string.Equals(AccountNumbering.LocalOf(account.Code), natural, StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(account.LocalCode, natural, StringComparison.OrdinalIgnoreCase))
            {
                yield return Issue("coa", "LOCAL_CODE_MISMATCH", "Medium", account.Id.ToString(), account.Code,
                    "LocalCode لا يطابق الرمز المحلي للحساب " + account.Code,
                    "زامِن LocalCode مع الجزء المحلي من Code.", true);
            }

            if (!string.IsNullOrWhiteSpace(natural))
            {
                // Stale means the code differs, ignoring case, from the natural code qualified
                // with the company and branch passed in.
                var expected = AccountNumbering.Qualify(companyCode, branchCode, natural);
                if (!string.Equals(account.Code, expected, StringComparison.OrdinalIgnoreCase))
                    yield return Issue("coa", "COA_NUMBERING_STALE", "High", account.Id.ToString(), account.Code,
                        $"رمز الحساب {account.Code} لا يطابق النظام الجديد ({expected})",
                        "أعد ضبط ترقيم الحسابات وفقاً للشركة/الفرع الحاليين.", true);
            }
        }

        foreach (var journal in journals)
        {
            // The year comes from the UTC posting time, and every journal check and plan in this
            // class uses the same UTC year.
            var year = journal.PostedAt.UtcDateTime.Year;
            if (!IsStandardJournalNumber(journal.Number, year))
                yield return Issue("journals", "LEGACY_JOURNAL_FORMAT", "Medium", journal.Id.ToString(), journal.Number,
                    "رقم قيد قديم غير قياسي: " + journal.Number,
                    "أعد ترقيم القيد إلى JOURNAL-YYYY-#####.", true);

            foreach (var line in journal.Lines.Where(l => !string.IsNullOrWhiteSpace(l.AccountCode)))
            {
                // Only lines whose code fails to parse are examined. They are reported only if
                // exactly one account in the journal's company matches; unknown or ambiguous codes
                // yield no issue.
                if (!AccountNumbering.TryParse(line.AccountCode, out _, out _, out _))
                {
                    var resolved = TryResolveQualifiedCode(line.AccountCode, journal.CompanyId, accounts);
                    if (resolved != null)
                        yield return Issue("journals", "UNQUALIFIED_JOURNAL_LINE_CODE", "Medium", journal.Id.ToString(), line.AccountCode,
                            $"سطر قيد {journal.Number} يستخدم رمزاً قديماً: {line.AccountCode} → {resolved}",
                            "حوّل الرمز إلى الصيغة المؤهلة.", true);
                }
            }
        }

        // Grouping ignores case. Every member of a duplicated group is reported, including the one
        // that would be kept.
        foreach (var dup in journals.Where(static j => !string.IsNullOrWhiteSpace(j.Number))
                     .GroupBy(static j => j.Number, StringComparer.OrdinalIgnoreCase)
                     .Where(g => g.Count() > 1))
        {
            foreach (var j in dup)
                yield return Issue("journals", "DUPLICATE_JOURNAL_NUMBER", "High", j.Id.ToString(), j.Number,
                    "رقم قيد مكرر: " + j.Number, "أعد ترقيم القيود المكررة.", true);
        }

        // Example: the stored counter for 2024 is 12 and JOURNAL-2024-00015 exists, so 15 > 12
        // yields drift. A year with no stored entry is never reported.
        foreach (var yearGroup in journals.GroupBy(j => j.PostedAt.UtcDateTime.Year))
        {
            var year = yearGroup.Key;
            var maxInUse = yearGroup
                .Select(j => ParseJournalSequence(j.Number, year))
                .Where(n => n > 0)
                .DefaultIfEmpty(0)
                .Max();
            if (journalSequenceByYear.TryGetValue(year, out var stored) && maxInUse > stored)
                yield return Issue("journals", "JOURNAL_SEQUENCE_DRIFT", "Medium", year.ToString(), DocTypeJournal,
                    $"تسلسل القيود لعام {year} متأخر: آخر رقم {stored} بينما أقصى رقم مستخدم {maxInUse}",
                    "زامِن تسلسل الأرقام مع القيود المرحّلة.", true);
        }
    }

    /// <summary>
    /// Mutates the given accounts in place and returns one "REQUALIFY_ACCOUNT:" entry per account
    /// it rewrote. Accounts that are qualified and already have a matching LocalCode are skipped,
    /// even when they are stale.
    /// </summary>
    public static IReadOnlyList<string> ApplyQualifyAccounts(
        IReadOnlyCollection<Account> accounts,
        string companyCode,
        string branchCode,
        Guid branchId,
        bool fixAll,
        IReadOnlySet<string> wantedCodes)
    {
        var applied = new List<string>();
        foreach (var acc in accounts)
        {
            var unqualified = !AccountNumbering.TryParse(acc.Code, out _, out _, out _);
            var natural = AccountNumbering.NaturalCode(acc);
            // An empty LocalCode counts as a mismatch, and so does a blank natural code compared
            // with any LocalCode.
            var localMismatch = string.IsNullOrWhiteSpace(acc.LocalCode) ||
                !string.Equals(acc.LocalCode, natural, StringComparison.OrdinalIgnoreCase);

            if (!unqualified && !localMismatch) continue;
            // The filter does not look at which condition the account has. Wanting either issue
            // code admits accounts with either condition.
            if (!fixAll &&
                !wantedCodes.Contains("UNQUALIFIED_ACCOUNT_CODE") &&
                !wantedCodes.Contains("LOCAL_CODE_MISMATCH"))
                continue;

            if (string.IsNullOrWhiteSpace(natural))
                acc.LocalCode = AccountNumbering.LocalOf(acc.Code);
            else
                acc.LocalCode = natural;

            acc.BranchId = branchId;
            // The new Code is built from the LocalCode just assigned, and BranchId is moved to the
            // target branch in the same step.
            acc.Code = AccountNumbering.Qualify(companyCode, branchCode, acc.LocalCode);
            applied.Add("REQUALIFY_ACCOUNT:" + acc.Code);
        }

        return applied;
    }

    /// <summary>
    /// Returns null for blank or already-qualified codes, and otherwise the code of the one
    /// matching account in the company, or null.
    /// </summary>
    public static string? RewriteAccountReference(string code, Guid companyId, IReadOnlyCollection<Account> accounts)
    {
        if (string.IsNullOrWhiteSpace(code)) return null;
        if (AccountNumbering.TryParse(code, out _, out _, out _)) return null;
        return TryResolveQualifiedCode(code, companyId, accounts);
    }

    /// <summary>
    /// Rows come out in Level, SortOrder, Code order so the plan is stable between runs. Only
    /// accounts needing a change appear.
    /// </summary>
    public static IReadOnlyList<CoaRenumberPlanRow> PlanCoaNumberingReset(
        IReadOnlyCollection<Account> accounts,
        string companyCode,
        string branchCode,
        CoaNumberingPolicy policy,
        IReadOnlyCollection<string> journalAccountCodes,
        IReadOnlyDictionary<string, IReadOnlyCollection<string>> externalReferences)
    {
        var journalCounts = CountReferenceCodes(journalAccountCodes);
        var docCounts = CountExternalReferences(accounts, externalReferences);
        var rows = new List<CoaRenumberPlanRow>();

        foreach (var account in accounts.OrderBy(a => a.Level).ThenBy(a => a.SortOrder).ThenBy(a => a.Code))
        {
            var oldCode = account.Code;
            var natural = AccountNumbering.NaturalCode(account);
            if (string.IsNullOrWhiteSpace(natural)) natural = AccountNumbering.LocalOf(oldCode);

            // An account has activity if any journal line or external reference uses its full
            // code, its natural or local part, or its LocalCode.
            var hasActivity = CountAccountActivity(account, oldCode, natural, journalCounts, docCounts) > 0;
            // newLocal ends up as natural.Trim() on every branch below. The branches only choose
            // the reason text.
            var newLocal = natural.Trim();
            var reason = "متوافق مع النظام الجديد.";
            var action = "Unchanged";

            if (!ChartOfAccounts.IsPosting(account))
            {
                reason = "حساب تجميعي — تأهيل البادئة فقط.";
            }
            else if (hasActivity)
            {
                reason = "حساب له حركات — يُحتفظ بالرقم المحلي.";
            }
            else
            {
                var localRes = CoaNumberingEngine.ValidateLocalFormat(newLocal, policy, null);
                if (!localRes.IsSuccess)
                {
                    newLocal = natural.Trim();
                    // A failed format check does not block the row; its error message becomes the
                    // reason.
                    reason = localRes.Error.GetValueOrDefault().Message;
                }
            }

            var expected = AccountNumbering.Qualify(companyCode, branchCode, newLocal);
            // Change means Code will be rewritten. SyncLocal means Code already matches but
            // LocalCode must be set, for example when LocalCode is empty or natural had
            // surrounding spaces.
            if (!string.Equals(oldCode, expected, StringComparison.OrdinalIgnoreCase))
                action = "Change";
            else if (!string.Equals(natural, newLocal, StringComparison.OrdinalIgnoreCase) ||
                     !string.Equals(account.LocalCode, newLocal, StringComparison.OrdinalIgnoreCase))
                action = "SyncLocal";

            if (action == "Unchanged") continue;

            rows.Add(new CoaRenumberPlanRow(
                account.Id, oldCode, natural, account.LocalName ?? account.Name, expected, newLocal, action, reason, hasActivity));
        }

        return rows;
    }

    /// <summary>
    /// Only rows inside the plan are compared; accounts left out of the plan are not consulted.
    /// </summary>
    public static Result ValidateCoaRenumberPlan(IReadOnlyList<CoaRenumberPlanRow> plan)
    {
        // Change and SyncLocal rows are checked together; SyncLocal rows keep their current code.
        var duplicates = plan.Where(static r => r.Action is "Change" or "SyncLocal")
            .GroupBy(static r => r.NewCode, StringComparer.OrdinalIgnoreCase)
            .Where(static g => g.Count() > 1)
            .ToList();

        return duplicates.Count > 0
            ? Result.Fail("VALIDATION", "أكواد جديدة مكررة في خطة إعادة ضبط الترقيم.")
            : Result.Ok();
    }

    /// <summary>يطبّق الخطة على instances الحسابات ويعيد خريطة الأكواد القديمة إلى الجديدة.</summary>
    public static Dictionary<string, string> ApplyCoaNumberingReset(
        IReadOnlyCollection<Account> accounts,
        IReadOnlyList<CoaRenumberPlanRow> plan,
        Guid branchId,
        IList<string> applied)
    {
        // The map ignores case, so later lookups match any casing of an old code.
        var mapping = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var row in plan)
        {
            // First throws if no account has the row's id, so the plan must be built from the same
            // collection.
            var acc = accounts.First(a => a.Id == row.AccountId);
            // Aliases are registered before the Unchanged check, so even unchanged rows would
            // contribute mappings.
            RegisterAccountAliases(mapping, acc, row.OldCode, row.NewCode);
            if (row.Action == "Unchanged") continue;

            // Each change is logged into the caller's list, and only when the value actually
            // differs.
            if (!string.Equals(acc.Code, row.NewCode, StringComparison.OrdinalIgnoreCase))
            {
                acc.Code = row.NewCode;
                applied.Add("COA_CODE:" + row.OldCode + "->" + row.NewCode);
            }

            if (!string.Equals(acc.LocalCode, row.NewLocalCode, StringComparison.OrdinalIgnoreCase))
            {
                acc.LocalCode = row.NewLocalCode;
                applied.Add("COA_LOCAL:" + row.OldLocalCode + "->" + row.NewLocalCode);
            }

            // BranchId is reassigned for every applied row, even when neither code changed.
            acc.BranchId = branchId;
        }

        return mapping;
    }

    /// <summary>
    /// Returns 1 or 0 so callers can sum how many references were rewritten. The setter runs only
    /// when the code actually changes.
    /// </summary>
    public static int ApplyAccountCodeMapping(
        IReadOnlyDictionary<string, string> mapping,
        Guid companyId,
        IReadOnlyCollection<Account> accounts,
        string? code,
        Action<string> setter)
    {
        if (TryResolveMappedCode(mapping, code, companyId, accounts, out var resolved))
        {
            setter(resolved);
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Trims the input, then tries the reset map and falls back to unique-account resolution. A
    /// result equal to the input counts as no change and returns false.
    /// </summary>
    public static bool TryResolveMappedCode(
        IReadOnlyDictionary<string, string> mapping,
        string? code,
        Guid companyId,
        IReadOnlyCollection<Account> accounts,
        out string resolved)
    {
        resolved = string.Empty;
        if (string.IsNullOrWhiteSpace(code)) return false;
        var trimmed = code.Trim();
        if (mapping.TryGetValue(trimmed, out var mapped) &&
            !string.Equals(mapped, trimmed, StringComparison.OrdinalIgnoreCase))
        {
            resolved = mapped;
            return true;
        }

        var next = RewriteAccountReference(trimmed, companyId, accounts);
        if (next is not null && !string.Equals(next, trimmed, StringComparison.OrdinalIgnoreCase))
        {
            resolved = next;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Years are handled in ascending order, and within a year by PostedAt then Id. The first
    /// journal holding each standard number keeps it; duplicates and non-standard numbers get new
    /// ones. The result lists only the journals being renumbered.
    /// </summary>
    public static IReadOnlyDictionary<Guid, string> PlanJournalRenumber(IReadOnlyCollection<LedgerJournalSnapshot> journals)
    {
        var plan = new Dictionary<Guid, string>();
        var usedNumbers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var yearGroup in journals.GroupBy(j => j.PostedAt.UtcDateTime.Year).OrderBy(g => g.Key))
        {
            var year = yearGroup.Key;
            var ordered = yearGroup.OrderBy(j => j.PostedAt).ThenBy(j => j.Id).ToList();
            var keep = new HashSet<Guid>();

            foreach (var j in ordered)
            {
                if (!IsStandardJournalNumber(j.Number, year)) continue;
                if (usedNumbers.Contains(j.Number)) continue;
                usedNumbers.Add(j.Number);
                keep.Add(j.Id);
            }

            // Numbers from other years parse to 0, so this is the highest kept sequence of this
            // year. Example: kept 00001 and 00003 give next = 3, and the others receive 00004,
            // 00005 and so on; gaps are not filled.
            var next = usedNumbers
                .Select(n => ParseJournalSequence(n, year))
                .DefaultIfEmpty(0)
                .Max();

            foreach (var j in ordered)
            {
                if (keep.Contains(j.Id)) continue;
                string fresh;
                // Loops past any number already taken, so no fresh number collides with a kept or
                // earlier assigned one.
                do
                {
                    next++;
                    fresh = FormatJournalNumber(year, next);
                } while (usedNumbers.Contains(fresh));

                plan[j.Id] = fresh;
                usedNumbers.Add(fresh);
            }
        }

        return plan;
    }

    /// <summary>
    /// For each year, gives the highest sequence after applying the renumber plan. Non-standard
    /// numbers are ignored, and years without a standard number are absent.
    /// </summary>
    public static IReadOnlyDictionary<int, int> PlannedSequenceSync(
        IReadOnlyCollection<LedgerJournalSnapshot> journals,
        IReadOnlyDictionary<Guid, string> renumberPlan)
    {
        var sync = new Dictionary<int, int>();
        foreach (var j in journals)
        {
            var year = j.PostedAt.UtcDateTime.Year;
            var number = renumberPlan.TryGetValue(j.Id, out var planned) ? planned : j.Number;
            var seq = ParseJournalSequence(number, year);
            if (seq <= 0) continue;
            sync[year] = Math.Max(sync.GetValueOrDefault(year), seq);
        }

        return sync;
    }

    /// <summary>
    /// Matches the local part of the code against each account's natural code, not its LocalCode,
    /// within one company. Zero or several matches give null.
    /// </summary>
    public static string? TryResolveQualifiedCode(string code, Guid companyId, IReadOnlyCollection<Account> accounts)
    {
        var local = AccountNumbering.LocalOf(code);
        var candidates = accounts.Where(a =>
                a.CompanyId == companyId &&
                string.Equals(AccountNumbering.NaturalCode(a), local, StringComparison.OrdinalIgnoreCase))
            .ToList();
        return candidates.Count == 1 ? candidates[0].Code : null;
    }

    public static bool IsStandardJournalNumber(string? number, int year)
    {
        if (string.IsNullOrWhiteSpace(number)) return false;
        // Empty pieces are dropped, so repeated dashes still split into three parts.
        var parts = number.Trim().Split('-', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 3) return false;
        if (!parts[0].Equals("JOURNAL", StringComparison.OrdinalIgnoreCase)) return false;
        if (!int.TryParse(parts[1], out var y) || y != year) return false;
        // The sequence must be exactly five characters and parse to a positive value, so 00000 is
        // rejected.
        return parts[2].Length == 5 && int.TryParse(parts[2], out var seq) && seq > 0;
    }

    /// <summary>
    /// Example: (2024, 7) gives JOURNAL-2024-00007. Only sequences 1 to 99999 come back through
    /// ParseJournalSequence.
    /// </summary>
    public static string FormatJournalNumber(int year, int sequence) => $"JOURNAL-{year}-{sequence:00000}";

    /// <summary>
    /// Returns 0 for a blank number, a non-standard number or one from another year, and callers
    /// treat 0 as no sequence.
    /// </summary>
    public static int ParseJournalSequence(string? number, int year)
    {
        if (!IsStandardJournalNumber(number, year)) return 0;
        var parts = number!.Trim().Split('-', StringSplitOptions.RemoveEmptyEntries);
        return int.TryParse(parts[2], out var seq) ? seq : 0;
    }

    /// <summary>
    /// Every alias points to the new code, and a later row overwrites an earlier row's mapping for
    /// the same alias. The new code itself is never mapped.
    /// </summary>
    private static void RegisterAccountAliases(
        IDictionary<string, string> mapping,
        Account account,
        string oldCode,
        string newCode)
    {
        foreach (var alias in EnumerateAccountAliases(account, oldCode))
        {
            if (string.Equals(alias, newCode, StringComparison.OrdinalIgnoreCase)) continue;
            mapping[alias] = newCode;
        }
    }

    /// <summary>
    /// Yields the old code, LocalCode, natural code and the old code's local part, and may repeat a
    /// value. Repeats are harmless because the map is keyed.
    /// </summary>
    private static IEnumerable<string> EnumerateAccountAliases(Account account, string oldCode)
    {
        yield return oldCode;
        if (!string.IsNullOrWhiteSpace(account.LocalCode))
            yield return account.LocalCode;
        var natural = AccountNumbering.NaturalCode(account);
        if (!string.IsNullOrWhiteSpace(natural))
            yield return natural;
        var local = AccountNumbering.LocalOf(oldCode);
        if (!string.IsNullOrWhiteSpace(local))
            yield return local;
    }

    /// <summary>
    /// Two keys may be the same string and be counted twice, but callers only test whether the sum
    /// is above zero.
    /// </summary>
    private static int CountAccountActivity(
        Account account,
        string code,
        string local,
        IReadOnlyDictionary<string, int> journalCounts,
        IReadOnlyDictionary<Guid, int> docCounts)
        => journalCounts.GetValueOrDefault(code)
         + journalCounts.GetValueOrDefault(local)
         + (string.IsNullOrWhiteSpace(account.LocalCode) ? 0 : journalCounts.GetValueOrDefault(account.LocalCode))
         + docCounts.GetValueOrDefault(account.Id);

    /// <summary>
    /// Counts ignore case and skip blank codes.
    /// </summary>
    private static Dictionary<string, int> CountReferenceCodes(IReadOnlyCollection<string> codes)
    {
        var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (var code in codes.Where(static c => !string.IsNullOrWhiteSpace(c)))
            counts[code] = counts.GetValueOrDefault(code) + 1;
        return counts;
    }

    private static Dictionary<Guid, int> CountExternalReferences(
        IReadOnlyCollection<Account> accounts,
        IReadOnlyDictionary<string, IReadOnlyCollection<string>> externalReferences)
    {
        // Maps each account's Code, LocalCode and natural code to its id. A code shared by several
        // accounts goes to the first of them in the collection's order.
        var codeToAccount = accounts
            .SelectMany(a => new[] { a.Code, a.LocalCode, AccountNumbering.NaturalCode(a) }
                .Where(static c => !string.IsNullOrWhiteSpace(c))
                .Select(c => (Code: c!, Id: a.Id)))
            .GroupBy(static x => x.Code, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(static g => g.Key, static g => g.First().Id, StringComparer.OrdinalIgnoreCase);

        var counts = new Dictionary<Guid, int>();
        // The source names used as keys are ignored; only the codes are counted, and codes
        // matching no account are dropped.
        foreach (var (_, codes) in externalReferences)
        foreach (var code in codes.Where(static c => !string.IsNullOrWhiteSpace(c)))
        {
            if (!codeToAccount.TryGetValue(code, out var id)) continue;
            counts[id] = counts.GetValueOrDefault(id) + 1;
        }

        return counts;
    }

    private static LedgerMaintenanceIssue Issue(
        string ledger,
        string code,
        string severity,
        string entityId,
        string entityCode,
        string message,
        string suggestedFix,
        bool autoFixAvailable)
        => new(ledger, code, severity, entityId, entityCode, message, suggestedFix, autoFixAvailable);
}
