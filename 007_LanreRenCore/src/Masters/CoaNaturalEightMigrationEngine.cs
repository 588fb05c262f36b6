/*
 * Post-processes a renumbering simulation into a plan that moves posting accounts to fixed-length,
 * all-digit natural codes. When the policy does not enforce eight digits, the base rows are
 * returned as they are. Otherwise each row for a posting account without a conforming natural code
 * is kept as legacy if it has journal use, blocked if the code is not numeric, or proposed with a
 * zero-padded code. Skipped, already proposed, non-posting and conforming rows pass through
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanreRen.Core.Masters;

/// <summary>
/// Upgrades legacy NNN-style local codes to fixed 8-digit natural tokens.
/// Only applied when journal movement count is zero (per account).
/// </summary>
public static class CoaNaturalEightMigrationEngine
{
    /// <summary>
    /// Row order follows AccountRenumberingEngine.Simulate, one output row per input row.
    /// </summary>
    public static IReadOnlyList<AccountRenumberSimulationRow> BuildPlan(
        IReadOnlyCollection<Account> accounts,
        IReadOnlyCollection<string> journalAccountCodes,
        IReadOnlyDictionary<string, IReadOnlyCollection<string>> externalReferences,
        CoaNumberingPolicy policy)
    {
        var baseRows = AccountRenumberingEngine.Simulate(accounts, journalAccountCodes, externalReferences, policy);
        if (!policy.EnforceNatural8Digits)
            return baseRows;

        // Counts how often each journal code appears, ignoring case, so movement can be looked up
        // by any form of an account's code.
        var journalCounts = journalAccountCodes
            .GroupBy(c => c, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.Count(), StringComparer.OrdinalIgnoreCase);

        // Adds the hits under the full code, the natural code and the non-blank local code. The
        // forms can overlap and count the same entries twice, but only whether the sum is above
        // zero is used.
        int MovementCount(Account account)
        {
            var byCode = account.Code;
            var byNatural = AccountNumbering.NaturalCode(account);
            return journalCounts.GetValueOrDefault(byCode, 0)
                   + journalCounts.GetValueOrDefault(byNatural, 0)
                   + (string.IsNullOrWhiteSpace(account.LocalCode) ? 0 : journalCounts.GetValueOrDefault(account.LocalCode, 0));
        }

        var rows = new List<AccountRenumberSimulationRow>();
        foreach (var row in baseRows)
        {
            // Rows the simulation already skipped or proposed are not renormalized.
            if (row.Status is "Skipped" or "Proposed")
            {
                rows.Add(row);
                continue;
            }

            // A locked posting account with a non-conforming natural code becomes LegacyKeep
            // without any movement count. Locked rows for missing, non-posting or conforming
            // accounts stay Locked.
            if (row.Status == "Locked")
            {
                var lockedAccount = accounts.FirstOrDefault(a => a.Id == row.AccountId);
                if (lockedAccount == null || !ChartOfAccounts.IsPosting(lockedAccount))
                {
                    rows.Add(row);
                    continue;
                }

                var lockedNatural = AccountNumbering.NaturalCode(lockedAccount);
                if (lockedNatural.Length == CoaNumberingEngine.NaturalPostingDigitLength && lockedNatural.All(char.IsDigit))
                {
                    rows.Add(row);
                    continue;
                }

                rows.Add(row with
                {
                    Status = "LegacyKeep",
                    Reason = "حساب له حركة — يبقى برقمه حتى ترحيل mapping يدوي.",
                    Error = "Natural length != 8 with journal activity.",
                });
                continue;
            }

            var account = accounts.FirstOrDefault(a => a.Id == row.AccountId);
            if (account == null || !ChartOfAccounts.IsPosting(account))
            {
                rows.Add(row);
                continue;
            }

            var natural = AccountNumbering.NaturalCode(account);
            if (natural.Length == CoaNumberingEngine.NaturalPostingDigitLength && natural.All(char.IsDigit))
            {
                rows.Add(row);
                continue;
            }

            // Journal use takes precedence over the numeric check, so a used account with letters
            // in its code is LegacyKeep, not Blocked.
            if (MovementCount(account) > 0)
            {
                rows.Add(row with
                {
                    Status = "LegacyKeep",
                    Reason = "حساب له حركة — يبقى برقمه حتى ترحيل mapping يدوي.",
                    Error = "Natural length != 8 with journal activity.",
                });
                continue;
            }

            if (!natural.All(char.IsDigit))
            {
                rows.Add(row with
                {
                    Status = "Blocked",
                    Reason = "الرقم المحلي ليس أرقاماً فقط — يتطلب تصحيحاً يدوياً.",
                    Error = "Non-numeric local.",
                });
                continue;
            }

            // Pads on the left with zeros, so "101" becomes "00000101" when
            // NaturalPostingDigitLength is 8. PadLeft never shortens a longer code. Company and
            // branch are reused from the old code so the account stays in its books.
            var padded8 = natural.PadLeft(CoaNumberingEngine.NaturalPostingDigitLength, '0');
            var company = ExtractCompany(row.OldCode);
            var branch = ExtractBranch(row.OldCode);
            var newCode = AccountNumbering.Qualify(company, branch, padded8);

            rows.Add(row with
            {
                NewLocalCode = padded8,
                NewCode = newCode,
                Status = "Proposed",
                Reason = "تطبيع إلى 8 أرقام (§61) — بدون حركة.",
                Error = null,
            });
        }

        return rows;
    }

    /// <summary>
    /// Both helpers split on '/' and drop empty parts, defaulting to "01" when a part is missing.
    /// For example, "02/05/101" gives company "02" and branch "05".
    /// </summary>
    private static string ExtractCompany(string code)
    {
        var parts = code.Split('/', StringSplitOptions.RemoveEmptyEntries);
        return parts.Length == 0 ? "01" : parts[0];
    }

    private static string ExtractBranch(string code)
    {
        var parts = code.Split('/', StringSplitOptions.RemoveEmptyEntries);
        return parts.Length >= 2 ? parts[1] : "01";
    }
}
