namespace LanreRen.Core.Localization;

/// <summary>
/// Combines the built-in catalog with a tenant's own languages and overrides.
/// </summary>
public static class I18nComposer
{
    /// <summary>
    /// An active tenant language with exactly this code (ignoring case) wins; otherwise the
    /// built-in catalog resolves the locale, falling back to its default language.
    /// </summary>
    public static LanguageInfo Resolve(string? locale, IEnumerable<I18nLanguage> languages)
    {
        var code = locale?.Trim();
        if (!string.IsNullOrEmpty(code))
        {
            var own = languages.FirstOrDefault(l =>
                string.Equals(l.Status, "Active", StringComparison.OrdinalIgnoreCase)
                && string.Equals(l.Code, code, StringComparison.OrdinalIgnoreCase));
            if (own is not null)
                return new LanguageInfo(own.Code, own.Dictionary, own.Name, own.NativeName, own.Direction);
        }

        return I18nCatalog.Resolve(locale);
    }

    /// <summary>
    /// The resolved language's built-in texts ("en" gives English, anything else Arabic) with the
    /// overrides laid on top; blank override values are skipped. Keys ignore case.
    /// </summary>
    public static IReadOnlyDictionary<string, string> Dictionary(
        string? locale,
        IEnumerable<I18nLanguage> languages,
        IEnumerable<I18nEntry> overrides)
    {
        var language = Resolve(locale, languages);
        var baseline = language.Dictionary == "en" ? I18nCatalog.English : I18nCatalog.Arabic;
        var result = new Dictionary<string, string>(baseline, StringComparer.OrdinalIgnoreCase);
        foreach (var entry in overrides)
        {
            if (!string.IsNullOrWhiteSpace(entry.Key) && !string.IsNullOrWhiteSpace(entry.Value))
                result[entry.Key.Trim()] = entry.Value;
        }

        return result;
    }
}
