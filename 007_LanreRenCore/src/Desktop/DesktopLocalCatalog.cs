using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using LanreRen.Core.Data;

namespace LanreRen.Core.Desktop;

/// <summary>
/// Reads and writes the local catalog file under the writable data root
/// (<c>data/cache/local-catalog.json</c>) and judges whether it still describes the database the
/// desktop is about to use.
/// </summary>
public static class DesktopLocalCatalog
{
    public const string CatalogFileName = "local-catalog.json";
    public const string TablesFileName = "local-tables.txt";

    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    /// <summary>A blank content root uses the default data directory.</summary>
    public static string CatalogFilePath(string? contentRoot) =>
        Path.Combine(CacheDirectory(contentRoot), CatalogFileName);

    public static string LogosDirectory(string? contentRoot) =>
        Path.Combine(CacheDirectory(contentRoot), "logos");

    /// <summary>A missing, unreadable or malformed file reads as null.</summary>
    public static DesktopLocalCatalogDocument? TryLoad(string? contentRoot)
    {
        var path = CatalogFilePath(contentRoot);
        if (!File.Exists(path))
            return null;
        try
        {
            return JsonSerializer.Deserialize<DesktopLocalCatalogDocument>(File.ReadAllText(path), JsonOptions);
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>Writes through a temporary file, so a reader never sees half a document.</summary>
    public static void Save(string? contentRoot, DesktopLocalCatalogDocument document)
    {
        var path = CatalogFilePath(contentRoot);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var temp = path + ".tmp";
        File.WriteAllText(temp, JsonSerializer.Serialize(document, JsonOptions), Encoding.UTF8);
        File.Move(temp, path, overwrite: true);
    }

    /// <summary>Keeps the plain table list beside the catalog, one name a line.</summary>
    public static void RememberTables(string? contentRoot, IEnumerable<string> tables)
    {
        var path = Path.Combine(CacheDirectory(contentRoot), TablesFileName);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllLines(path, tables, Encoding.UTF8);
    }

    /// <summary>
    /// The database file the catalog describes: the configured Database:SqlAnywhereFile, else the
    /// default ERP database file for this content root. Always a full path.
    /// </summary>
    public static string ResolveCatalogDatabaseFile(string contentRoot)
    {
        var configured = SqlAnywhereDeployment.Load(contentRoot).DatabaseFile;
        return Path.GetFullPath(string.IsNullOrWhiteSpace(configured)
            ? SqlAnywhereRules.ResolveErpDatabaseFile(contentRoot)
            : configured);
    }

    /// <summary>
    /// Identifies a database file by its full path and creation time, not by content, so ordinary
    /// writes keep the fingerprint while a replaced or different file changes it. A missing file
    /// gives "missing".
    /// </summary>
    public static string ComputeDatabaseFingerprint(string? databaseFile)
    {
        if (string.IsNullOrWhiteSpace(databaseFile) || !File.Exists(databaseFile))
            return "missing";
        var full = Path.GetFullPath(databaseFile);
        var identity = $"{full.ToUpperInvariant()}|{File.GetCreationTimeUtc(full).Ticks}";
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(identity)))[..32].ToLowerInvariant();
    }

    /// <summary>
    /// Valid when the catalog describes the current database file, its schema was found complete,
    /// it lists every table it counts, and the count reaches the minimum for its schema scope.
    /// </summary>
    public static bool IsValidForStartup(string contentRoot, DesktopLocalCatalogDocument? document)
    {
        if (document is null || !document.SchemaEnsuredComplete)
            return false;
        var minimum = ActivitySchemaScopeRules.MinCompleteTableCount(
            ActivitySchemaScopeRules.ScopeFromCatalogDocument(document));
        if (document.TableCount < minimum || document.Tables.Count != document.TableCount)
            return false;
        return string.Equals(
            document.DatabaseFingerprint,
            ComputeDatabaseFingerprint(ResolveCatalogDatabaseFile(contentRoot)),
            StringComparison.OrdinalIgnoreCase);
    }

    public static bool NeedsRefresh(string contentRoot) =>
        !IsValidForStartup(contentRoot, TryLoad(contentRoot));

    public static string SummarizeCompletenessAr(DesktopLocalCatalogDocument document)
    {
        var minimum = ActivitySchemaScopeRules.MinCompleteTableCount(
            ActivitySchemaScopeRules.ScopeFromCatalogDocument(document));
        if (document.SchemaEnsuredComplete && document.TableCount >= minimum)
            return $"الجداول مكتملة: {document.TableCount} جدول (الحد الأدنى {minimum}).";
        var reason = document.SchemaEnsuredComplete ? "" : " — لم يُتحقق من اكتمال هيكل القاعدة";
        return $"الجداول غير مكتملة: {document.TableCount} من {minimum} على الأقل{reason}.";
    }

    private static string CacheDirectory(string? contentRoot) =>
        Path.Combine(DesktopWritablePaths.WritableInstallDataRoot(contentRoot ?? string.Empty), "cache");
}
