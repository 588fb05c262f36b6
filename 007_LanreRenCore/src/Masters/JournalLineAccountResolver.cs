/*
 * Looks up a journal line's account by matching the trimmed code, ignoring case, against each
 * account's code, local code or natural code. Blank input gives null.
 */
namespace LanreRen.Core.Masters;

public static class JournalLineAccountResolver
{
    public static Account? Resolve(IReadOnlyCollection<Account> accounts, string? code)
    {
        if (string.IsNullOrWhiteSpace(code))
        {
            return null;
        }

        var trimmed = code.Trim();
        // The first account in the collection that matches any of the three codes wins.
        return accounts.FirstOrDefault(a =>
            string.Equals(a.Code, trimmed, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(a.LocalCode, trimmed, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(AccountNumbering.NaturalCode(a), trimmed, StringComparison.OrdinalIgnoreCase));
    }
}
