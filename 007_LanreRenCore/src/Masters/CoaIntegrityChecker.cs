/*
 * Checks a chart of accounts for structural and usage problems and returns each finding as a
 * CoaIntegrityIssue with a code, a severity, optional account id and code, a message, a suggested
 * fix and an auto-fix flag. Scan looks for duplicate codes, bad parent links, blank local codes,
 * inactive headers with active children, and journal or external references that match no account,
 * then sorts the result by severity. ScanJournalHealth flags unbalanced journals and inactive
 * accounts that have movement. CompletenessCheck reports required kinds of posting account that
 * are absent. The three methods share no state, and numbering and posting rules come from
 * AccountNumbering and ChartOfAccounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanreRen.Core.Masters;

/// <summary>
/// Severity is a free string. Scan ranks Critical, High and Medium and sorts any other value, such
/// as Warning, after them. AccountId is null for findings that are not tied to one account.
/// </summary>
public sealed record CoaIntegrityIssue(
    string Code,
    string Severity,
    string? AccountId,
    string? AccountCode,
    string Message,
    string? SuggestedFix,
    bool AutoFixAvailable);

public static class CoaIntegrityChecker
{
    /// <summary>
    /// Each rule runs over the whole list and appends to one shared list. One account can collect
    /// several issues, and every account in a duplicate group gets its own entry.
    /// </summary>
    public static IReadOnlyList<CoaIntegrityIssue> Scan(
        IReadOnlyCollection<Account> accounts,
        IReadOnlyCollection<string> journalAccountCodes,
        IReadOnlyDictionary<string, IReadOnlyCollection<string>> externalReferences)
    {
        var issues = new List<CoaIntegrityIssue>();
        // Parent lookups use this map. Account Ids must be unique, because ToDictionary throws on
        // a repeated key.
        var byId = accounts.ToDictionary(a => a.Id);

        // Duplicate natural code inside same company and branch
        var localDupGroups = accounts
            .GroupBy(a => (a.CompanyId, a.BranchId, Natural: AccountNumbering.NaturalCode(a).ToLowerInvariant()))
            .Where(g => g.Count() > 1)
            .ToList();
        // The grouping key is company, branch and the lower-cased natural code. So "A1" and "a1"
        // in the same books collide, while the same code in another branch does not, and a pair of
        // duplicates yields two issues.
        foreach (var g in localDupGroups)
        {
            foreach (var a in g)
            {
                issues.Add(new CoaIntegrityIssue(
                    "DUPLICATE_LOCAL_CODE", "Critical", a.Id.ToString(), a.Code,
                    $"رقم محلي مكرر ({AccountNumbering.NaturalCode(a)}) داخل نفس الشركة والفرع.",
                    "غيّر الرقم أو أعد ترقيم الحساب المكرر.",
                    false));
            }
        }

        // Duplicate full code string
        var fullDupGroups = accounts.GroupBy(a => a.Code, StringComparer.OrdinalIgnoreCase).Where(g => g.Count() > 1).ToList();
        // Full codes are compared ignoring case across all companies and branches, so an account
        // can be flagged by both duplicate rules.
        foreach (var g in fullDupGroups)
        {
            foreach (var a in g)
            {
                issues.Add(new CoaIntegrityIssue(
                    "DUPLICATE_FULL_CODE", "Critical", a.Id.ToString(), a.Code,
                    "كود الحساب الكامل مكرر.",
                    "ادمج أو أعد ترقيم أحد الحسابات.",
                    false));
            }
        }

        foreach (var a in accounts)
        {
            if (a.ParentId is { } pid)
            {
                if (!byId.TryGetValue(pid, out var parent))
                {
                    issues.Add(new CoaIntegrityIssue(
                        "MISSING_PARENT", "High", a.Id.ToString(), a.Code,
                        "الأب غير موجود في دليل الحسابات.",
                        "عيّن أباً صالحاً أو اجعل الحساب جذراً.",
                        false));
                    // An unknown parent ends the checks for this account, so it is not also tested
                    // for a blank local code or as an inactive header.
                    continue;
                }

                if (!AccountNumbering.SameBooks(parent, a))
                {
                    issues.Add(new CoaIntegrityIssue(
                        "CROSS_BOOKS_PARENT", "Critical", a.Id.ToString(), a.Code,
                        "الحساب الأب يخص شركة أو فرعاً مختلفاً.",
                        "انقل الحساب تحت أب في نفس الشركة والفرع.",
                        false));
                }

                // This tests the parent, not the account: any child of a posting account is
                // reported, whatever the child's own kind.
                if (ChartOfAccounts.IsPosting(parent))
                {
                    issues.Add(new CoaIntegrityIssue(
                        "POSTING_UNDER_POSTING", "High", a.Id.ToString(), a.Code,
                        "حساب تحت حساب ترحيل (يجب أن يكون الأب تجميعياً).",
                        "انقل الحساب تحت حساب Header.",
                        false));
                }

                // This runs for every account that has a parent. Each member of a loop, and each
                // account hanging below one, is reported separately.
                if (IsCircular(accounts, a, pid))
                {
                    issues.Add(new CoaIntegrityIssue(
                        "CIRCULAR_HIERARCHY", "Critical", a.Id.ToString(), a.Code,
                        "تسلسل هرمي دائري.",
                        "أزل أو صحّح ParentId.",
                        false));
                }
            }

            // A blank local code is the only Scan finding marked as auto-fixable.
            if (string.IsNullOrWhiteSpace(AccountNumbering.NaturalCode(a)))
            {
                issues.Add(new CoaIntegrityIssue(
                    "MISSING_LOCAL_CODE", "High", a.Id.ToString(), a.Code,
                    "الرقم المحلي للحساب فارغ.",
                    "استخراج LocalCode من الرقم المؤهل.",
                    true));
            }

            // Only direct children are examined, so active grandchildren under an inactive child
            // do not trigger this. The whole list is rescanned for each account.
            if (!ChartOfAccounts.IsPosting(a) && string.Equals(a.Status, "Inactive", StringComparison.OrdinalIgnoreCase) &&
                accounts.Any(x => x.ParentId == a.Id && !string.Equals(x.Status, "Inactive", StringComparison.OrdinalIgnoreCase)))
            {
                issues.Add(new CoaIntegrityIssue(
                    "INACTIVE_HEADER_WITH_ACTIVE_CHILD", "Medium", a.Id.ToString(), a.Code,
                    "حساب تجميعي معطّل وله أبناء نشطون.",
                    "فعّل الحساب التجميعي أو عطّل الأبناء.",
                    false));
            }
        }

        // Blank journal codes are ignored and repeats collapse ignoring case, so each unmatched
        // code gives one issue with a null AccountId. Whether a code matches is decided by
        // AccountNumbering.Matches.
        foreach (var code in journalAccountCodes.Where(c => !string.IsNullOrWhiteSpace(c)).Distinct(StringComparer.OrdinalIgnoreCase))
        {
            if (accounts.Any(a => AccountNumbering.Matches(a, code))) continue;
            issues.Add(new CoaIntegrityIssue(
                "ORPHAN_JOURNAL_CODE", "High", null, code,
                $"قيد يستخدم حساباً غير موجود في الدليل: {code}",
                "أنشئ الحساب أو صحّح القيد.",
                false));
        }

        // The area key only appears in the message. A code missing in two areas is reported once
        // per area.
        foreach (var (area, codes) in externalReferences)
        {
            foreach (var code in codes.Where(c => !string.IsNullOrWhiteSpace(c)).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                if (accounts.Any(a => AccountNumbering.Matches(a, code))) continue;
                issues.Add(new CoaIntegrityIssue(
                    "BROKEN_MAPPING", "Medium", null, code,
                    $"مرجع في {area} يشير إلى حساب غير موجود: {code}",
                    "حدّث الإعدادات أو أنشئ الحساب.",
                    false));
            }
        }

        // Sorts Critical, then High, then Medium, then any other severity, and within a severity
        // by issue code. OrderBy is stable, so issues with the same code keep their insertion
        // order.
        return issues
            .OrderBy(i => i.Severity switch { "Critical" => 0, "High" => 1, "Medium" => 2, _ => 3 })
            .ThenBy(i => i.Code)
            .ToList();
    }

    /// <summary>Journal health rules: unbalanced journals and inactive accounts with posted movement.</summary>
    public static IReadOnlyList<CoaIntegrityIssue> ScanJournalHealth(
        IReadOnlyCollection<(Guid Id, string EntryNo, decimal Debit, decimal Credit)> journals,
        IReadOnlyCollection<Account> accounts,
        IReadOnlyDictionary<Guid, int> movementByAccountId)
    {
        // This list is returned unsorted: unbalanced journals come first, then inactive accounts.
        var issues = new List<CoaIntegrityIssue>();
        foreach (var j in journals)
        {
            // Both sides are rounded to four decimals before comparing, using decimal.Round's
            // default banker's rounding. So a debit of 100.00004 against a credit of 100.0000
            // passes, while 100.0001 against 100.0000 is flagged. The journal Id and entry number
            // fill the account fields.
            if (decimal.Round(j.Debit, 4) != decimal.Round(j.Credit, 4))
            {
                issues.Add(new CoaIntegrityIssue(
                    "UNBALANCED_JOURNAL", "Critical", j.Id.ToString(), j.EntryNo,
                    $"قيد غير متوازن: مدين {j.Debit:0.####} ≠ دائن {j.Credit:0.####}.",
                    "راجع سطور القيد أو ألغِ الترحيل.",
                    false));
            }
        }

        foreach (var a in accounts.Where(x => string.Equals(x.Status, "Inactive", StringComparison.OrdinalIgnoreCase)))
        {
            // Accounts absent from the movement map count as zero and are not reported.
            if (movementByAccountId.GetValueOrDefault(a.Id) > 0)
            {
                issues.Add(new CoaIntegrityIssue(
                    "INACTIVE_WITH_MOVEMENT", "Warning", a.Id.ToString(), a.Code,
                    "حساب معطّل وله حركة مرحّلة.",
                    "فعّل الحساب أو انقل الحركة إلى حساب نشط.",
                    false));
            }
        }

        return issues;
    }

    /// <summary>
    /// Checks only that certain kinds of posting account exist at least once. Every issue returned
    /// has no account fields and is marked auto-fixable.
    /// </summary>
    public static IReadOnlyList<CoaIntegrityIssue> CompletenessCheck(
        IReadOnlyCollection<Account> accounts,
        bool inventoryEnabled,
        bool posEnabled)
    {
        var issues = new List<CoaIntegrityIssue>();
        // Only accounts accepted by ChartOfAccounts.CanPost count toward any requirement.
        var posting = accounts.Where(ChartOfAccounts.CanPost).ToList();

        // CASH_OR_BANK and RECEIVABLE both test only for an Asset posting account, so a single
        // Asset account satisfies both.
        RequireType(posting, "Asset", "CASH_OR_BANK", issues, "Medium", "حساب نقد/بنك (أصول)");
        RequireType(posting, "Asset", "RECEIVABLE", issues, "Medium", "حساب عملاء (ذمم مدينة)");
        RequireType(posting, "Liability", "PAYABLE", issues, "Medium", "حساب موردين (ذمم دائنة)");
        RequireType(posting, "Income", "REVENUE", issues, "Medium", "حساب إيرادات");
        RequireType(posting, "Expense", "EXPENSE", issues, "Medium", "حساب مصروفات");

        if (inventoryEnabled)
        {
            // These rules need a keyword in the code or names as well as a type, and they compare
            // Type with exact, case-sensitive equality, unlike RequireType. An Asset whose code
            // contains "1300" anywhere, such as "00013000", satisfies the inventory check.
            RequireMatch(posting, a => a.Type == "Asset" && ContainsAny(a, "1300", "inventory", "مخز"), "INVENTORY", issues, "Medium", "حساب مخزون");
            RequireMatch(posting, a => a.Type == "Expense" && ContainsAny(a, "5100", "cogs", "تكلف"), "COGS", issues, "Low", "حساب تكلفة مبيعات");
        }

        if (posEnabled)
        {
            // This is added only when point of sale is enabled. Any Asset posting account whose
            // code or names mention one of these tokens satisfies it.
            RequireMatch(posting, a => a.Type == "Asset" && ContainsAny(a, "1000", "cash", "نقد"), "POS_CASH", issues, "Low", "حساب نقدي لنقطة البيع");
        }

        return issues;
    }

    private static void RequireType(
        IReadOnlyCollection<Account> posting,
        string type,
        string issueCode,
        ICollection<CoaIntegrityIssue> issues,
        string severity,
        string label)
    {
        // Type is compared ignoring case, and one matching posting account is enough.
        if (!posting.Any(a => string.Equals(a.Type, type, StringComparison.OrdinalIgnoreCase)))
        {
            issues.Add(new CoaIntegrityIssue(
                issueCode, severity, null, null,
                $"لا يوجد حساب ترحيل من نوع {label} ({type}).",
                "توليد حسابات من قالب النشاط.",
                true));
        }
    }

    private static void RequireMatch(
        IReadOnlyCollection<Account> posting,
        Func<Account, bool> predicate,
        string issueCode,
        ICollection<CoaIntegrityIssue> issues,
        string severity,
        string label)
    {
        if (!posting.Any(predicate))
        {
            issues.Add(new CoaIntegrityIssue(
                issueCode, severity, null, null,
                $"لا يوجد {label} في دليل الحسابات.",
                "توليد حسابات من قالب النشاط.",
                true));
        }
    }

    private static bool ContainsAny(Account account, params string[] tokens)
    {
        // Code, local code and both names are joined with spaces, and null parts interpolate as
        // empty text. Tokens match as plain substrings, so "1000" also matches "10001".
        var hay = $"{account.Code} {account.LocalCode} {account.Name} {account.LocalName}".ToLowerInvariant();
        return tokens.Any(t => hay.Contains(t, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Walks up from start through ParentId, finding each ancestor by linear search. It reports a
    /// cycle when the walk returns to start, or when it meets start's own parent again after the
    /// first step. For D under A, where A and B point at each other, the walk visits A, then B,
    /// then A again at step three, and returns true.
    /// </summary>
    private static bool IsCircular(IReadOnlyCollection<Account> all, Account start, Guid suspectedAncestor)
    {
        var cur = start;
        var guard = 0;
        while (cur.ParentId is { } curParent)
        {
            // A chain deeper than 64 links is treated as not circular.
            if (guard++ >= 64) break;
            if (curParent == start.Id) return true;
            if (curParent == suspectedAncestor && guard > 1) return true;
            cur = all.FirstOrDefault(a => a.Id == curParent);
            if (cur is null) break;
        }

        return false;
    }
}
