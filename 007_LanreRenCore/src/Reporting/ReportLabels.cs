/*
 * Builds code and name labels for accounts and parties in reports. Account lookup goes through
 * StatementMapping.Find, display codes prefer the local code, and the Combined methods join the
 * two parts with a dash unless they are equal.
 */
namespace LanreRen.Core.Reporting;

/// <summary>Prefer local chart numbering (1001) over international marker (101).</summary>
public static class ReportLabels
{
    /// <summary>
    /// A blank or whitespace LocalCode falls back to Code.
    /// </summary>
    public static string DisplayAccountCode(ReportAccount account)
        => string.IsNullOrWhiteSpace(account.LocalCode) ? account.Code : account.LocalCode;

    /// <summary>Resolve chart row by international marker (101) or localized code (1001).</summary>
    public static ReportAccount? FindAccount(IReadOnlyList<ReportAccount> chart, string accountCode)
        => StatementMapping.Find(chart, accountCode);

    /// <summary>Code/name pair for dual columns; localizes marker → local code when available.</summary>
    public static (string Code, string Name) AccountParts(ReportAccount account)
    {
        var code = DisplayAccountCode(account);
        return (code, account.Name);
    }

    public static (string Code, string Name) AccountParts(IReadOnlyList<ReportAccount> chart, string accountCode)
    {
        var account = FindAccount(chart, accountCode);
        // An unknown code is used as both code and name, so CombinedAccount shows it only once.
        if (account is null)
            return (accountCode, accountCode);
        return AccountParts(account);
    }

    public static (string Code, string Name) PartyParts(string? code, string? name)
    {
        // A blank code becomes an em dash, and a blank name falls back to the resolved code.
        var resolvedCode = string.IsNullOrWhiteSpace(code) ? "—" : code.Trim();
        var resolvedName = string.IsNullOrWhiteSpace(name) ? resolvedCode : name.Trim();
        return (resolvedCode, resolvedName);
    }

    /// <summary>Single-line label when property expansion is not wanted.</summary>
    public static string CombinedAccount(IReadOnlyList<ReportAccount> chart, string accountCode)
    {
        var (code, name) = AccountParts(chart, accountCode);
        // Avoids labels like "101 — 101" when the account was not found.
        return code == name ? name : $"{code} — {name}";
    }

    public static string CombinedParty(string? code, string? name)
    {
        var (resolvedCode, resolvedName) = PartyParts(code, name);
        // Example: a blank code with name "Tenant A" gives "Tenant A", while code "C01" with that
        // name gives "C01 — Tenant A"; a blank code and blank name give "—".
        if (resolvedCode == "—" || resolvedCode == resolvedName)
            return resolvedName;
        return $"{resolvedCode} — {resolvedName}";
    }
}
