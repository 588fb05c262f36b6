/*
 * Each method returns Result.Ok or the first failed check as a VALIDATION failure, so a caller
 * sees one message at a time. Fields are rewritten before any check, so a row that fails is still
 * left trimmed. I18nComposer matches language codes and the Active status ignoring case.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Localization;

/// <summary>
/// Validation for tenant languages and text overrides. Both methods trim and canonicalise the row
/// in place before checking it.
/// </summary>
public static class I18nRules
{
    public const int MaxKeyLength = 128;
    public const int MaxValueLength = 512;

    public static Result NormalizeLanguage(I18nLanguage language)
    {
        language.Code = (language.Code ?? string.Empty).Trim();
        language.Name = (language.Name ?? string.Empty).Trim();
        // A blank native name falls back to the already trimmed Name, so it passes the
        // 80-character check whenever Name does.
        language.NativeName = string.IsNullOrWhiteSpace(language.NativeName) ? language.Name : language.NativeName.Trim();
        language.Dictionary = (language.Dictionary ?? string.Empty).Trim().ToLowerInvariant();
        language.Direction = (language.Direction ?? string.Empty).Trim().ToLowerInvariant();
        // A blank Status becomes Active. Other values are only trimmed here and get their exact
        // casing at the end.
        language.Status = string.IsNullOrWhiteSpace(language.Status) ? "Active" : language.Status.Trim();

        // Codes look like "fr" or "fr-FR": letters and digits in hyphen-separated parts.
        if (language.Code.Length is 0 or > 16
            || language.Code.Split('-').Any(part => part.Length == 0 || !part.All(char.IsAsciiLetterOrDigit)))
            return Result.Fail("VALIDATION", "Language code must look like \"fr\" or \"fr-FR\" (at most 16 characters).");
        if (language.Name.Length is 0 or > 80 || language.NativeName.Length > 80)
            return Result.Fail("VALIDATION", "Language name is required (at most 80 characters).");
        // Dictionary and Direction were lowercased above, so " EN " passes as en and "RTL" passes
        // as rtl.
        if (language.Dictionary is not ("ar" or "en"))
            return Result.Fail("VALIDATION", "Dictionary must be ar or en.");
        if (language.Direction is not ("rtl" or "ltr"))
            return Result.Fail("VALIDATION", "Direction must be rtl or ltr.");
        // A case-insensitive match is rewritten to one spelling, so "inactive" is stored as
        // "Inactive".
        if (language.Status.Equals("Active", StringComparison.OrdinalIgnoreCase)) language.Status = "Active";
        else if (language.Status.Equals("Inactive", StringComparison.OrdinalIgnoreCase)) language.Status = "Inactive";
        else return Result.Fail("VALIDATION", "Status must be Active or Inactive.");
        return Result.Ok();
    }

    public static Result NormalizeEntry(I18nEntry entry)
    {
        entry.Locale = (entry.Locale ?? string.Empty).Trim();
        entry.Key = (entry.Key ?? string.Empty).Trim();
        // Whitespace-only values become empty and still pass, unlike Key. I18nComposer skips blank
        // override values.
        entry.Value = (entry.Value ?? string.Empty).Trim();
        if (entry.Locale.Length is 0 or > 16)
            return Result.Fail("VALIDATION", "Locale is required (at most 16 characters).");
        if (entry.Key.Length is 0 or > MaxKeyLength)
            return Result.Fail("VALIDATION", $"Key is required (at most {MaxKeyLength} characters).");
        if (entry.Value.Length > MaxValueLength)
            return Result.Fail("VALIDATION", $"Value is limited to {MaxValueLength} characters.");
        return Result.Ok();
    }
}
