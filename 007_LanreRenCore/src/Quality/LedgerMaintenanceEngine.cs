/*
 * Scans a chart of accounts, its parties, journals and cash/bank books for integrity problems, and
 * applies limited fixes that fill in missing account links. Scan gathers issues from the COA
 * checker, three private scanners and, when company and branch codes are given, the numbering
 * repair engine. It then sorts them into one LedgerMaintenanceScan with severity counts.
 * ApplyPartyFixes and ApplyCashBookFixes change the passed objects in place and return one
 * "CODE:entityCode" token per change. They only fill blank links that the scan reports with
 * AutoFixAvailable set; broken, duplicate or non-posting links are reported but never changed
 * here.
 */
using LanreRen.Core.Crm;
using LanreRen.Core.Masters;

namespace LanreRen.Core.Quality;

/// <summary>Read-only deep scan + owner-approved quick fixes for GL, parties, and cash/bank links.</summary>
public static class LedgerMaintenanceEngine
{
    /// <summary>
    /// Builds the full issue list first, then sorts it and counts it. The input collections are
    /// only read here; nothing is modified. The collection sizes are copied into the result so a
    /// caller can see how much data was scanned next to how much was found.
    /// </summary>
    public static LedgerMaintenanceScan Scan(
        IReadOnlyCollection<Account> accounts,
        IReadOnlyCollection<Party> parties,
        IReadOnlyCollection<LedgerJournalSnapshot> journals,
        IReadOnlyCollection<CashBook> cashBooks,
        IReadOnlyCollection<string> journalAccountCodes,
        IReadOnlyDictionary<string, IReadOnlyCollection<string>> externalReferences,
        bool inventoryEnabled,
        bool posEnabled,
        string? companyCode = null,
        string? branchCode = null,
        IReadOnlyDictionary<int, int>? journalSequenceByYear = null)
    {
        // Every source appends into this one list, so the order within it does not matter: the
        // final ordering below is applied to all issues together.
        var issues = new List<LedgerMaintenanceIssue>();

        // Integrity issues and completeness issues from the COA checker both go through MapCoa, so
        // every issue from either call is tagged with the "coa" ledger.
        foreach (var iss in CoaIntegrityChecker.Scan(accounts, journalAccountCodes, externalReferences))
        {
            issues.Add(MapCoa(iss));
        }

        foreach (var iss in CoaIntegrityChecker.CompletenessCheck(accounts, inventoryEnabled, posEnabled))
        {
            issues.Add(MapCoa(iss));
        }

        issues.AddRange(ScanParties(parties, accounts));
        // ScanJournals and ScanCashBooks are lazy iterators, and AddRange enumerates them right
        // away. Their checks therefore run here, against the collections as they are at this
        // moment.
        issues.AddRange(ScanJournals(journals, accounts));
        issues.AddRange(ScanCashBooks(cashBooks, accounts));

        // Numbering checks need both codes; if either is null, empty or whitespace they are
        // skipped without any issue being raised. A missing sequence map is replaced by an empty
        // one so the engine never receives null.
        if (!string.IsNullOrWhiteSpace(companyCode) && !string.IsNullOrWhiteSpace(branchCode))
        {
            issues.AddRange(LedgerNumberingRepairEngine.Scan(
                companyCode,
                branchCode,
                accounts,
                journals,
                journalSequenceByYear ?? new Dictionary<int, int>()));
        }

        // Order by severity (Critical first), then ledger, then code.
        var ordered = issues
            .OrderBy(i => i.Severity switch
            {
                "Critical" => 0,
                "High" => 1,
                "Medium" => 2,
                _ => 3
            })
            .ThenBy(i => i.Ledger)
            .ThenBy(i => i.Code)
            .ToList();

        // Only the exact strings "Critical", "High", "Medium" and "Low" are counted in the
        // buckets. An issue with any other severity is sorted with Low and counted in the total,
        // but in no bucket, so the four bucket counts can add up to less than the total.
        return new LedgerMaintenanceScan(
            DateTimeOffset.UtcNow,
            ordered.Count,
            ordered.Count(i => i.Severity == "Critical"),
            ordered.Count(i => i.Severity == "High"),
            ordered.Count(i => i.Severity == "Medium"),
            ordered.Count(i => i.Severity == "Low"),
            accounts.Count,
            parties.Count,
            journals.Count,
            cashBooks.Count,
            ordered);
    }

    /// <summary>
    /// Fills a blank AR or AP code on a party from the given default and returns one token per
    /// change. A party that is both customer and supplier can receive both fixes and produce two
    /// tokens. A party whose existing code points to no account is left alone.
    /// </summary>
    public static IReadOnlyList<string> ApplyPartyFixes(
        IReadOnlyCollection<Party> parties,
        string? defaultReceivable,
        string? defaultPayable,
        bool fixAll,
        IReadOnlySet<string> wantedCodes)
    {
        var changed = new List<string>();

        foreach (var party in parties)
        {
            // All four conditions must hold. A blank default turns this fix off whatever fixAll
            // says, and when fixAll is false the issue code must be in wantedCodes, with the
            // collection's own comparer deciding the match.
            if (party.IsCustomer
                && string.IsNullOrWhiteSpace(party.ReceivableAccountCode)
                && !string.IsNullOrWhiteSpace(defaultReceivable)
                && (fixAll || wantedCodes.Contains("CUSTOMER_MISSING_AR")))
            {
                party.ReceivableAccountCode = defaultReceivable;
                // Example: customer C001 with no receivable code and default "1201" gets
                // ReceivableAccountCode "1201", and the token "CUSTOMER_MISSING_AR:C001" is added.
                changed.Add($"CUSTOMER_MISSING_AR:{party.Code}");
            }

            if (party.IsSupplier
                && string.IsNullOrWhiteSpace(party.PayableAccountCode)
                && !string.IsNullOrWhiteSpace(defaultPayable)
                && (fixAll || wantedCodes.Contains("SUPPLIER_MISSING_AP")))
            {
                party.PayableAccountCode = defaultPayable;
                changed.Add($"SUPPLIER_MISSING_AP:{party.Code}");
            }
        }

        return changed;
    }

    /// <summary>
    /// Links each cash book that has no GL account to the default that matches its kind, returning
    /// "MISSING_GL_LINK:code" tokens. Books that are already linked keep their code, even when the
    /// scan reports it as broken or non-posting.
    /// </summary>
    public static IReadOnlyList<string> ApplyCashBookFixes(
        IReadOnlyCollection<CashBook> cashBooks,
        string? defaultBankAccount,
        string? defaultCashAccount,
        bool fixAll,
        IReadOnlySet<string> wantedCodes)
    {
        var changed = new List<string>();

        foreach (var boxBook in cashBooks)
        {
            // A book that already has any non-blank code is skipped before any default is looked
            // at.
            if (!string.IsNullOrWhiteSpace(boxBook.AccountCode))
            {
                continue;
            }

            // Only a Kind equal to "Cash", ignoring case, uses the cash default. Every other kind,
            // including null, uses the bank default.
            var suggested = string.Equals(boxBook.Kind, "Cash", StringComparison.OrdinalIgnoreCase)
                ? defaultCashAccount
                : defaultBankAccount;

            if (string.IsNullOrWhiteSpace(suggested))
            {
                continue;
            }

            // The book is changed only when fixAll is set or MISSING_GL_LINK was requested.
            // Otherwise it stays unlinked and produces no token.
            if (fixAll || wantedCodes.Contains("MISSING_GL_LINK"))
            {
                boxBook.AccountCode = suggested;
                changed.Add($"MISSING_GL_LINK:{boxBook.Code}");
            }
        }

        return changed;
    }

    /// <summary>
    /// Copies a COA checker issue field by field and sets the ledger name to "coa", so COA issues
    /// sort and display alongside the other ledgers.
    /// </summary>
    private static LedgerMaintenanceIssue MapCoa(CoaIntegrityIssue issue) => new(
        "coa",
        issue.Code,
        issue.Severity,
        issue.AccountId,
        issue.AccountCode,
        issue.Message,
        issue.SuggestedFix,
        issue.AutoFixAvailable);

    /// <summary>
    /// Builds the party issues eagerly into a list. Duplicate-code issues come first, then the
    /// per-party checks in input order.
    /// </summary>
    private static IEnumerable<LedgerMaintenanceIssue> ScanParties(
        IReadOnlyCollection<Party> parties,
        IReadOnlyCollection<Account> accounts)
    {
        var issues = new List<LedgerMaintenanceIssue>();

        // The duplicate check ignores case, so "c001" and "C001" collide. Every party in a
        // colliding group is reported, so three parties sharing a code give three issues. Parties
        // with a blank code are left out here and are reported as MISSING_PARTY_CODE below.
        foreach (var duplicate in parties
                     .Where(p => !string.IsNullOrWhiteSpace(p.Code))
                     .GroupBy(p => p.Code, StringComparer.OrdinalIgnoreCase)
                     .Where(g => g.Count() > 1))
        {
            foreach (var party in duplicate)
            {
                issues.Add(new LedgerMaintenanceIssue(
                    "parties",
                    "DUPLICATE_PARTY_CODE",
                    "High",
                    party.Id.ToString(),
                    party.Code,
                    $"كود طرف مكرر: {party.Code}",
                    "غيّر كود العميل/المورد.",
                    false));
            }
        }

        foreach (var party in parties)
        {
            // A party with no code is identified by its Name instead, since there is no code to
            // show.
            if (string.IsNullOrWhiteSpace(party.Code))
            {
                issues.Add(new LedgerMaintenanceIssue(
                    "parties",
                    "MISSING_PARTY_CODE",
                    "Medium",
                    party.Id.ToString(),
                    party.Name,
                    $"طرف بدون كود: {party.Name}",
                    "أضف كوداً فريداً.",
                    false));
            }

            // For a customer, a blank receivable code and an unknown one are reported separately:
            // the blank case is Medium and can be auto-fixed, while an unknown code is High and
            // must be corrected by hand. Whether a code is known is decided by
            // AccountNumbering.Matches against any account.
            if (party.IsCustomer && string.IsNullOrWhiteSpace(party.ReceivableAccountCode))
            {
                issues.Add(new LedgerMaintenanceIssue(
                    "parties",
                    "CUSTOMER_MISSING_AR",
                    "Medium",
                    party.Id.ToString(),
                    party.Code,
                    $"عميل بدون حساب ذمم مدينة: {party.Name}",
                    "اربط بحساب عملاء من الدليل.",
                    true));
            }
            else if (party.IsCustomer
                     && !string.IsNullOrWhiteSpace(party.ReceivableAccountCode)
                     && !accounts.Any(a => AccountNumbering.Matches(a, party.ReceivableAccountCode)))
            {
                issues.Add(new LedgerMaintenanceIssue(
                    "parties",
                    "BROKEN_AR_CODE",
                    "High",
                    party.Id.ToString(),
                    party.ReceivableAccountCode,
                    $"حساب مدينة غير موجود للعميل {party.Code}: {party.ReceivableAccountCode}",
                    "صحّح حساب العملاء أو أنشئ الحساب.",
                    false));
            }

            // The supplier check mirrors the customer check for the payable code. It runs on its
            // own, so a party with both roles can raise one issue for each role.
            if (party.IsSupplier && string.IsNullOrWhiteSpace(party.PayableAccountCode))
            {
                issues.Add(new LedgerMaintenanceIssue(
                    "parties",
                    "SUPPLIER_MISSING_AP",
                    "Medium",
                    party.Id.ToString(),
                    party.Code,
                    $"مورد بدون حساب ذمم دائنة: {party.Name}",
                    "اربط بحساب موردين من الدليل.",
                    true));
            }
            else if (party.IsSupplier
                     && !string.IsNullOrWhiteSpace(party.PayableAccountCode)
                     && !accounts.Any(a => AccountNumbering.Matches(a, party.PayableAccountCode)))
            {
                issues.Add(new LedgerMaintenanceIssue(
                    "parties",
                    "BROKEN_AP_CODE",
                    "High",
                    party.Id.ToString(),
                    party.PayableAccountCode,
                    $"حساب دائنة غير موجود للمورد {party.Code}: {party.PayableAccountCode}",
                    "صحّح حساب الموردين أو أنشئ الحساب.",
                    false));
            }
        }

        return issues;
    }

    /// <summary>
    /// Yields the journal issues lazily in journal order. A single journal can give several issues:
    /// one for imbalance, one for each line with no account code, and one for each line with an
    /// unresolved code.
    /// </summary>
    private static IEnumerable<LedgerMaintenanceIssue> ScanJournals(
        IReadOnlyCollection<LedgerJournalSnapshot> journals,
        IReadOnlyCollection<Account> accounts)
    {
        foreach (var journal in journals)
        {
            // A journal with zero or one line gets only EMPTY_JOURNAL. The balance and line checks
            // are skipped for it.
            if (journal.Lines.Count < 2)
            {
                yield return new LedgerMaintenanceIssue(
                    "journals",
                    "EMPTY_JOURNAL",
                    "High",
                    journal.Id.ToString(),
                    journal.Number,
                    $"قيد بأقل من سطرين: {journal.Number}",
                    "أضف سطوراً أو احذف القيد.",
                    false);
                continue;
            }

            // Debits and credits are summed as exact decimals with no tolerance. For example,
            // lines of 100 debit, 60 credit and 39.995 credit give 100 ≠ 99.995, which is
            // Critical, even though the message format "0.##" shows both sides as 100.
            var debit = journal.Lines.Sum(l => l.Debit);
            var credit = journal.Lines.Sum(l => l.Credit);
            if (debit != credit)
            {
                yield return new LedgerMaintenanceIssue(
                    "journals",
                    "UNBALANCED_JOURNAL",
                    "Critical",
                    journal.Id.ToString(),
                    journal.Number,
                    $"قيد غير متوازن {journal.Number}: مدين {debit:0.##} ≠ دائن {credit:0.##}",
                    "صحّح مبالغ القيد يدوياً.",
                    false);
            }

            // Each line with a blank code is reported separately, and all of these issues carry
            // the journal number, not a line reference.
            foreach (var line in journal.Lines.Where(l => string.IsNullOrWhiteSpace(l.AccountCode)))
            {
                yield return new LedgerMaintenanceIssue(
                    "journals",
                    "MISSING_ACCOUNT_CODE",
                    "High",
                    journal.Id.ToString(),
                    journal.Number,
                    $"سطر بلا حساب في القيد {journal.Number}",
                    "أضف رمز الحساب.",
                    false);
            }

            // A code that matches no account is reported only if TryResolveQualifiedCode, given
            // the journal's company, also returns null. A qualified code that resolves to an
            // account does not count as an orphan.
            foreach (var line in journal.Lines.Where(l =>
                         !string.IsNullOrWhiteSpace(l.AccountCode)
                         && !accounts.Any(a => AccountNumbering.Matches(a, l.AccountCode))))
            {
                var resolved = LedgerNumberingRepairEngine.TryResolveQualifiedCode(line.AccountCode, journal.CompanyId, accounts);
                if (resolved is not null)
                {
                    continue;
                }

                yield return new LedgerMaintenanceIssue(
                    "journals",
                    "ORPHAN_JOURNAL_CODE",
                    "High",
                    journal.Id.ToString(),
                    line.AccountCode,
                    $"قيد {journal.Number} يستخدم حساباً غير موجود: {line.AccountCode}",
                    "أنشئ الحساب أو صحّح القيد.",
                    false);
            }
        }
    }

    /// <summary>
    /// Works like ScanParties, with duplicate-code issues first and then the per-book link checks.
    /// Issues are yielded lazily.
    /// </summary>
    private static IEnumerable<LedgerMaintenanceIssue> ScanCashBooks(
        IReadOnlyCollection<CashBook> cashBooks,
        IReadOnlyCollection<Account> accounts)
    {
        // Matching ignores case, and books with blank codes are left out. Every book in a
        // colliding group gets its own issue.
        var dupes = cashBooks
            .Where(b => !string.IsNullOrWhiteSpace(b.Code))
            .GroupBy(b => b.Code, StringComparer.OrdinalIgnoreCase)
            .Where(g => g.Count() > 1);
        foreach (var group in dupes)
        {
            foreach (var book in group)
            {
                yield return new LedgerMaintenanceIssue(
                    "cashbooks",
                    "DUPLICATE_CASHBOOK_CODE",
                    "High",
                    book.Id.ToString(),
                    book.Code,
                    $"كود بنك/صندوق مكرر: {book.Code}",
                    "غيّر الكود.",
                    false);
            }
        }

        foreach (var book in cashBooks)
        {
            // A book with no link gets only MISSING_GL_LINK, which is the one cash-book issue that
            // can be auto-fixed. The lookup and posting checks then do not run for it.
            if (string.IsNullOrWhiteSpace(book.AccountCode))
            {
                yield return new LedgerMaintenanceIssue(
                    "cashbooks",
                    "MISSING_GL_LINK",
                    "Medium",
                    book.Id.ToString(),
                    book.Code,
                    $"{book.Name} ({book.Kind}) بدون ربط بحساب GL",
                    "اربط بحساب بنك/نقد من الدليل.",
                    true);
                continue;
            }

            // The link is resolved with ChartOfAccounts.Find, not AccountNumbering.Matches as in
            // the party and journal checks, so the rules for matching a code can differ between
            // ledgers.
            var account = ChartOfAccounts.Find(accounts, book.AccountCode);
            if (account is null)
            {
                yield return new LedgerMaintenanceIssue(
                    "cashbooks",
                    "BROKEN_GL_LINK",
                    "High",
                    book.Id.ToString(),
                    book.AccountCode,
                    $"حساب GL غير موجود لـ {book.Code}: {book.AccountCode}",
                    "صحّح الربط أو أنشئ الحساب.",
                    false);
            }
            else if (!ChartOfAccounts.CanPost(account))
            {
                // The account exists but CanPost rejects it. This is Medium and not auto-fixed;
                // ApplyCashBookFixes never touches it, because the book already has a code.
                yield return new LedgerMaintenanceIssue(
                    "cashbooks",
                    "NON_POSTING_GL_LINK",
                    "Medium",
                    book.Id.ToString(),
                    book.AccountCode,
                    $"حساب GL لـ {book.Code} ليس حساب ترحيل.",
                    "اربط بحساب ترحيل.",
                    false);
            }
        }
    }
}
