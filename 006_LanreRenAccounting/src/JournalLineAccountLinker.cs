/*
 * Fills in AccountId on journal lines that have none by matching each line's AccountCode against
 * the given accounts. It sets the id on the line objects and returns how many lines it changed.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Masters;

namespace LanreRen.Accounting;

/// <summary>يربط سطور القيد بمعرّف الحساب عند عدم وجوده.</summary>
public static class JournalLineAccountLinker
{
    public static int LinkLines(IReadOnlyCollection<Account> accounts, IEnumerable<JournalLine> lines)
    {
        var linked = 0;
        foreach (var line in lines)
        {
            // A null or Guid.Empty id counts as unlinked; any other id leaves the line untouched.
            if (line.AccountId is { } id && id != Guid.Empty)
                continue;

            // A line whose code is blank or matches nothing stays unlinked and is not counted.
            var account = ResolveAccount(accounts, line.AccountCode);
            if (account is null)
                continue;

            line.AccountId = account.Id;
            linked++;
        }

        return linked;
    }

    public static Account? ResolveAccount(IReadOnlyCollection<Account> accounts, string? code)
    {
        if (string.IsNullOrWhiteSpace(code))
            return null;

        var trimmed = code.Trim();
        // The trimmed code may equal the account's Code, LocalCode or natural code, each compared
        // ignoring case. The first account in collection order that matches any of them wins.
        return accounts.FirstOrDefault(a =>
            string.Equals(a.Code, trimmed, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(a.LocalCode, trimmed, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(AccountNumbering.NaturalCode(a), trimmed, StringComparison.OrdinalIgnoreCase));
    }
}
