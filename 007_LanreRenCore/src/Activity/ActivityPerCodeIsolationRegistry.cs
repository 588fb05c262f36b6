namespace LanreRen.Core.Activity;

/// <summary>
/// Per-activity isolated storage: one entry per official taxonomy code, owning the tables
/// act_{code}_config and act_{code}_cycle plus the depth tables act_{code}_{suffix}.
/// </summary>
public static class ActivityPerCodeIsolationRegistry
{
    /// <summary>
    /// TablePrefix ends with an underscore so a suffix can be appended directly
    /// (act_retail_ + doc = act_retail_doc).
    /// </summary>
    public sealed record Entry(
        string Code,
        string TablePrefix,
        string ConfigTable,
        string CycleTable);

    /// <summary>
    /// Built once from the taxonomy, ordered by code; aliases resolve to their official code, so
    /// each code appears once.
    /// </summary>
    public static IReadOnlyList<Entry> Entries => EntriesLazy.Value;

    private static readonly Lazy<IReadOnlyList<Entry>> EntriesLazy = new(Build);

    private static readonly Lazy<Dictionary<string, Entry>> ByCode = new(() =>
        Entries.ToDictionary(e => e.Code, StringComparer.OrdinalIgnoreCase));

    /// <summary>
    /// The code is matched ignoring case after normalising ('-' becomes '_'); aliases are not
    /// followed, so only an official code finds its entry.
    /// </summary>
    public static bool TryGet(string? activityCode, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out Entry? entry)
    {
        entry = null;
        var code = ActivityTaxonomy.Normalize(activityCode);
        return code.Length > 0 && ByCode.Value.TryGetValue(code, out entry);
    }

    private static IReadOnlyList<Entry> Build() =>
        ActivityTaxonomy.All()
            .Select(n => ActivityTaxonomy.Resolve(n.Code).Code)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(c => c, StringComparer.OrdinalIgnoreCase)
            .Select(For)
            .ToArray();

    private static Entry For(string code)
    {
        // Table names are plain identifiers: the code is already lower case with underscores.
        var prefix = $"act_{code}_";
        return new Entry(code, prefix, prefix + "config", prefix + "cycle");
    }
}
