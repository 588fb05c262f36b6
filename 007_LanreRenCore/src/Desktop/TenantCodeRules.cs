namespace LanreRen.Core.Desktop;

/// <summary>Derives the tenant code a new installation signs in with.</summary>
public static class TenantCodeRules
{
    public const string Default = "MAIN";
    public const int MaxLength = 64;

    /// <summary>
    /// Upper-cases the company code and keeps letters, digits, '-' and '_' ("Acme Co." gives
    /// "ACMECO"); nothing left gives "MAIN".
    /// </summary>
    public static string FromCompanyCode(string? companyCode)
    {
        var code = new string((companyCode ?? string.Empty).Trim().ToUpperInvariant()
            .Where(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_')
            .ToArray());
        if (code.Length > MaxLength)
            code = code[..MaxLength];
        return code.Length == 0 ? Default : code;
    }
}
