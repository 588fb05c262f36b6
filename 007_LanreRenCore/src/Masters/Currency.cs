/*
 * Defines the company-scoped currency master row, a built-in list of currencies to seed new
 * companies with, and the rules that clean up and validate a currency row. CurrencyCatalog
 * supplies a default code for blank input. CurrencyRules.Normalize edits a row in place and then
 * returns a Result that either succeeds or carries a VALIDATION failure.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Masters;

/// <summary>Master currency (code + display name).</summary>
public sealed class Currency
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Symbol { get; set; }
    public int DecimalPlaces { get; set; } = 2;
    public bool IsDefault { get; set; }
    public string Status { get; set; } = "Active";
}

public static class CurrencyCatalog
{
    /// <summary>
    /// Used by OrDefault as the fallback when no code is given.
    /// </summary>
    public const string DefaultCode = "SAR";

    /// <summary>ISO-style codes for new companies.</summary>
    public static readonly (string Code, string Arabic, string Symbol)[] BuiltIn =
    [
        ("SAR", "ريال سعودي", "ر.س"),
        ("EGP", "جنيه مصري", "ج.م"),
        ("AED", "درهم إماراتي", "د.إ"),
        ("KWD", "دينار كويتي", "د.ك"),
        ("QAR", "ريال قطري", "ر.ق"),
        ("BHD", "دينار بحريني", "د.ب"),
        ("OMR", "ريال عُماني", "ر.ع"),
        ("JOD", "دينار أردني", "د.أ"),
        ("USD", "دولار أمريكي", "$"),
        ("EUR", "يورو", "€"),
        ("GBP", "جنيه إسترليني", "£"),
    ];

    /// <summary>
    /// Null, empty or whitespace input returns "SAR"; anything else is trimmed and upper-cased,
    /// e.g. " usd " becomes "USD". The result is not checked against BuiltIn.
    /// </summary>
    public static string OrDefault(string code) =>
        string.IsNullOrWhiteSpace(code) ? DefaultCode : code.Trim().ToUpperInvariant();
}

public static class CurrencyRules
{
    /// <summary>
    /// Cleanup runs before any check, so the row stays trimmed and upper-cased even when a failure
    /// is returned.
    /// </summary>
    public static Result Normalize(Currency row)
    {
        row.Code = row.Code.Trim().ToUpperInvariant();
        row.Name = row.Name.Trim();
        row.Symbol = string.IsNullOrWhiteSpace(row.Symbol) ? null : row.Symbol.Trim();
        // Any status other than "Inactive" (in any letter case) becomes "Active", including null
        // or unknown words.
        row.Status = string.Equals(row.Status, "Inactive", StringComparison.OrdinalIgnoreCase) ? "Inactive" : "Active";
        // Checks run in order and only the first failure is reported.
        if (row.DecimalPlaces is < 0 or > 6)
            return Result.Fail("VALIDATION", "Decimal places must be between 0 and 6.");
        // Length is measured after trimming, so " us " fails at 2 characters while "usd" passes as
        // "USD". Letters are not otherwise checked.
        if (string.IsNullOrWhiteSpace(row.Code) || row.Code.Length is < 3 or > 8)
            return Result.Fail("VALIDATION", "Currency code must be 3–8 characters.");
        if (string.IsNullOrWhiteSpace(row.Name))
            return Result.Fail("VALIDATION", "Currency name is required.");

        return Result.Ok();
    }
}
