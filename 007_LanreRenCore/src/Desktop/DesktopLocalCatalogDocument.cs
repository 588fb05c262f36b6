namespace LanreRen.Core.Desktop;

/// <summary>
/// The desktop's local memory of the database: which file it describes (fingerprint and size),
/// its table names, whether the schema was found complete, and the cached company logos.
/// </summary>
public sealed class DesktopLocalCatalogDocument
{
    public string CatalogRevision { get; init; } = string.Empty;
    public DateTimeOffset RefreshedAtUtc { get; init; }
    public string DatabaseFingerprint { get; init; } = string.Empty;
    public long DatabaseBytes { get; init; }
    public int TableCount { get; init; }
    public bool BootstrapSeedApplied { get; init; }
    public bool SchemaEnsuredComplete { get; init; }
    public IReadOnlyList<string> Tables { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> SampleTables { get; init; } = Array.Empty<string>();
    public IReadOnlyList<DesktopCompanyLogoCacheEntry> CompanyLogos { get; init; } = Array.Empty<DesktopCompanyLogoCacheEntry>();

    /// <summary>Full or SingleActivity (see <see cref="Data.ActivitySchemaScopeRules"/>); blank means Full.</summary>
    public string? ActivitySchemaScope { get; init; }

    public string? FocusedActivityCode { get; init; }
}
