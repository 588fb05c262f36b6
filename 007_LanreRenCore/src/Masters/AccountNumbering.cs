namespace LanreRen.Core.Masters;

/// <summary>
/// Qualified account codes: every account code is written "company/branch/local", e.g.
/// "DEMO/HQ/1010", so two branches (or two companies) never share a code while the local part
/// stays the same. The local part itself never holds a slash.
/// </summary>
public static class AccountNumbering
{
    public const char Separator = '/';

    /// <summary>
    /// Builds "company/branch/local" from trimmed parts. A local code that already carries a
    /// prefix is reduced to its local part first, so qualifying twice gives the same code.
    /// </summary>
    public static string Qualify(string companyCode, string branchCode, string localCode)
        => $"{companyCode?.Trim()}{Separator}{branchCode?.Trim()}{Separator}{LocalOf(localCode)}";

    /// <summary>
    /// True only for exactly three non-blank "/" parts; the parts come back trimmed. Any other
    /// input (a bare local code, null, blank parts) gives false and empty strings.
    /// </summary>
    public static bool TryParse(string? code, out string companyCode, out string branchCode, out string localCode)
    {
        companyCode = branchCode = localCode = string.Empty;
        if (string.IsNullOrWhiteSpace(code)) return false;

        var parts = code.Trim().Split(Separator);
        if (parts.Length != 3 || parts.Any(string.IsNullOrWhiteSpace)) return false;

        companyCode = parts[0].Trim();
        branchCode = parts[1].Trim();
        localCode = parts[2].Trim();
        return true;
    }

    /// <summary>
    /// The local part of a code: the text after the last "/", or the whole trimmed code when it
    /// has no prefix. Null or blank gives an empty string.
    /// </summary>
    public static string LocalOf(string? code)
    {
        if (string.IsNullOrWhiteSpace(code)) return string.Empty;
        var trimmed = code.Trim();
        var index = trimmed.LastIndexOf(Separator);
        return index < 0 ? trimmed : trimmed[(index + 1)..].Trim();
    }

    /// <summary>
    /// The account's natural (local) code: the local part of LocalCode, or of Code when LocalCode
    /// is blank. A LocalCode that wrongly holds a qualified code still yields its local part.
    /// </summary>
    public static string NaturalCode(Account account)
        => LocalOf(string.IsNullOrWhiteSpace(account.LocalCode) ? account.Code : account.LocalCode);

    /// <summary>
    /// Plain reference match, ignoring case: the trimmed code equals the account's Code, its
    /// LocalCode or its natural code. A code qualified for other books does not match.
    /// </summary>
    public static bool Matches(Account account, string? code)
    {
        if (string.IsNullOrWhiteSpace(code)) return false;
        var trimmed = code.Trim();
        return string.Equals(account.Code, trimmed, StringComparison.OrdinalIgnoreCase)
            || string.Equals(account.LocalCode, trimmed, StringComparison.OrdinalIgnoreCase)
            || string.Equals(NaturalCode(account), trimmed, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Both accounts belong to the same books: same company and same branch.</summary>
    public static bool SameBooks(Account a, Account b)
        => a.CompanyId == b.CompanyId && a.BranchId == b.BranchId;
}
