/*
 * Builds and saves a local catalog document for the desktop database: the base table names, the
 * database file's fingerprint and size, and a cache of company logo files exported from stored
 * attachments. ListBaseTableInventoryAsync tries a provider-specific catalog query, then an
 * alternate system-table query, and finally falls back to table names from the EF model, tagging
 * the result with its source. RefreshAsync combines that inventory with file metadata and,
 * optionally, freshly exported logos, then saves the document and records the table list.
 * RefreshCompanyLogoAsync rewrites one company's logo entry and copies the other fields from the
 * saved document, and TryResolveLogoPath turns saved entries back into absolute file paths.
 */
using System.Runtime.CompilerServices;
using LanreRen.Core.Desktop;
using LanreRen.Core.Files;
using LanreRen.Core.Data;
using LanreRen.Core.Tenancy;
using LanreRen.Infrastructure.Files;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Desktop;

public static class DesktopLocalCatalogService
{
    /// <summary>
    /// Source tag for names read by a live query against the database; RefreshAsync counts the
    /// schema as complete only for this source.
    /// </summary>
    public const string SourceSql = "sql";
    /// <summary>
    /// Source tag for when both queries failed or found nothing and the names came from the EF
    /// model's entity types instead.
    /// </summary>
    public const string SourceEfModel = "ef-model";

    /// <summary>
    /// Drops the source tag, so callers cannot tell live table names from EF model names.
    /// </summary>
    public static async Task<IReadOnlyList<string>> ListBaseTableNamesAsync(
        LanreRenDbContext db,
        CancellationToken cancellationToken = default) =>
        (await ListBaseTableInventoryAsync(db, cancellationToken)).Names;

    /// <summary>
    /// Pairs the sorted table names with SourceSql or SourceEfModel so callers can judge where the
    /// list came from.
    /// </summary>
    public sealed record TableInventory(IReadOnlyList<string> Names, string Source);

    public static async Task<TableInventory> ListBaseTableInventoryAsync(
        LanreRenDbContext db,
        CancellationToken cancellationToken = default)
    {
        // The capacity only preallocates; the list grows past it if needed and is reused by the
        // second attempt.
        var names = new List<string>(1600);
        try
        {
            var connection = db.Database.GetDbConnection();
            await using var cmd = connection.CreateCommand();
            // Opens the connection through EF only when it is not already open, so an open
            // connection is reused.
            if (cmd.Connection?.State != System.Data.ConnectionState.Open)
                await db.Database.OpenConnectionAsync(cancellationToken);
            // On SQLite the query lists tables in sqlite_master except internal ones; otherwise it
            // reads base tables created by the DBA user, accepting the table type as a string or
            // as a number.
            var isSqlite = Microsoft.EntityFrameworkCore.SqliteDatabaseFacadeExtensions.IsSqlite(db.Database);
            cmd.CommandText = isSqlite
                ? "SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%'"
                : """
                  SELECT table_name
                  FROM SYS.SYSTABLE
                  WHERE creator = USER_ID('DBA')
                    AND (
                      table_type = 'BASE'
                      OR table_type = 1
                      OR UPPER(CAST(table_type AS VARCHAR(16))) = 'BASE'
                    )
                  """;
            cmd.CommandTimeout = 60;
            await using var reader = await cmd.ExecuteReaderAsync(cancellationToken);
            while (await reader.ReadAsync(cancellationToken))
                names.Add(reader.GetString(0));
            // Case-insensitive sorting gives a stable order whatever order the catalog returned
            // rows in.
            names.Sort(StringComparer.OrdinalIgnoreCase);
            // An empty SQLite result is returned as is, while an empty result from the other
            // provider moves on to the alternate query; any exception, cancellation included, also
            // moves on.
            if (names.Count > 0 || isSqlite)
                return new TableInventory(names, SourceSql);
        }
        catch
        {
            // fall through to the fallback query
        }

        try
        {
            // Clears rows added before the first attempt failed part-way, so they never mix with
            // this query's rows.
            names.Clear();
            var connection = db.Database.GetDbConnection();
            await using var cmd = connection.CreateCommand();
            if (cmd.Connection?.State != System.Data.ConnectionState.Open)
                await db.Database.OpenConnectionAsync(cancellationToken);
            // The alternate query matches the creator by name rather than by id and checks only
            // the string table type; if the first attempt threw on SQLite, this query is sent
            // there too, and any failure goes to the EF fallback.
            cmd.CommandText =
                """
                SELECT table_name FROM SYS.SYSTABLE WHERE table_type = 'BASE' AND UPPER(USER_NAME(creator)) = 'DBA'
                """;
                cmd.CommandTimeout = 90;
            await using var reader = await cmd.ExecuteReaderAsync(cancellationToken);
            while (await reader.ReadAsync(cancellationToken))
                names.Add(reader.GetString(0));
            names.Sort(StringComparer.OrdinalIgnoreCase);
            // Zero rows counts as failure here, so the EF model is used instead.
            if (names.Count > 0)
                return new TableInventory(names, SourceSql);
        }
        catch
        {
            // fall through to EF metadata
        }

        // Last resort: table names mapped by EF entity types, without blanks and with
        // case-insensitive duplicates merged, e.g. entities mapped to Orders and orders give one
        // name.
        var efNames = db.Model.GetEntityTypes()
            .Select(t => t.GetTableName())
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .Select(n => n!)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
            .ToList();

        return new TableInventory(efNames, SourceEfModel);
    }

    public static async Task<DesktopLocalCatalogDocument> RefreshAsync(
        LanreRenDbContext db,
        string contentRoot,
        bool bootstrapSeedApplied,
        CancellationToken cancellationToken = default,
        bool schemaEnsuredComplete = true,
        bool includeLogos = false,
        ActivitySchemaScopeRules.Scope? schemaScope = null)
    {
        // A null scope means the full schema; the scope sets the minimum table count for a
        // complete schema.
        var scope = schemaScope ?? ActivitySchemaScopeRules.Scope.Full;
        var minCompleteTables = ActivitySchemaScopeRules.MinCompleteTableCount(scope);
        var databaseFile = DesktopLocalCatalog.ResolveCatalogDatabaseFile(contentRoot);
        SqlAnywhereRules.TryPersistConfiguredDatabaseFile(contentRoot, databaseFile);
        var fingerprint = DesktopLocalCatalog.ComputeDatabaseFingerprint(databaseFile);
        // A missing database file gives a size of zero rather than an exception.
        var fileBytes = File.Exists(databaseFile) ? new FileInfo(databaseFile).Length : 0L;
        // The saved document is loaded before the new one replaces it, so its logo entries can be
        // kept when logos are not exported again.
        var previous = DesktopLocalCatalog.TryLoad(contentRoot);
        var (names, source) = await ListBaseTableInventoryAsync(db, cancellationToken);
        var tableCount = names.Count;
        // The sample list holds at most the first 32 names in sorted order.
        var sampleTables = names.Take(32).ToList();
        var enumeratedFromSql = string.Equals(source, SourceSql, StringComparison.OrdinalIgnoreCase);
        // The schema counts as complete only if the caller says so, the names came from a live
        // query, and there are at least the scope's minimum; e.g. with a minimum of 100, 120 names
        // from SQL pass but 120 names from the EF model do not.
        var schemaComplete = schemaEnsuredComplete
            && enumeratedFromSql
            && tableCount >= minCompleteTables
            && names.Count == tableCount;

        IReadOnlyList<DesktopCompanyLogoCacheEntry> logos;
        if (includeLogos)
        {
            var logosDir = DesktopLocalCatalog.LogosDirectory(contentRoot);
            Directory.CreateDirectory(logosDir);
            var store = new DiskAttachmentStore(Path.Combine(
                DesktopWritablePaths.WritableInstallDataRoot(contentRoot), "attachments"));
            // Reads only the needed columns, untracked; companies without a logo attachment are
            // skipped in the loop below.
            var companyRows = await db.Companies.AsNoTracking()
                .Select(c => new { c.Id, c.Code, c.Name, c.LogoAttachmentId })
                .ToListAsync(cancellationToken);
            var exported = new List<DesktopCompanyLogoCacheEntry>();
            // Logos are exported one at a time; a failed export leaves that company out of the new
            // list, and its earlier entry is not carried over.
            foreach (var c in companyRows.Where(c => c.LogoAttachmentId is not null))
            {
                var entry = await ExportCompanyLogoAsync(
                    db, store, logosDir, c.Id, c.Code, c.Name, c.LogoAttachmentId!.Value, cancellationToken);
                if (entry is not null)
                    exported.Add(entry);
            }

            logos = exported;
        }
        else
        {
            // Preserve previously exported logo paths.
            logos = previous?.CompanyLogos ?? Array.Empty<DesktopCompanyLogoCacheEntry>();
        }

        // This document replaces the saved one as a whole, so every field is filled here.
        var doc = new DesktopLocalCatalogDocument
        {
            CatalogRevision = "2026-09-25.2",
            RefreshedAtUtc = DateTimeOffset.UtcNow,
            DatabaseFingerprint = fingerprint,
            DatabaseBytes = fileBytes,
            TableCount = tableCount,
            BootstrapSeedApplied = bootstrapSeedApplied,
            SchemaEnsuredComplete = schemaComplete,
            Tables = names,
            SampleTables = sampleTables,
            CompanyLogos = logos,
            ActivitySchemaScope = scope.Mode,
            FocusedActivityCode = scope.FocusedActivityCode,
        };

        // The document is saved first and the table names are recorded by a separate call.
        DesktopLocalCatalog.Save(contentRoot, doc);
        DesktopLocalCatalog.RememberTables(contentRoot, names);
        return doc;
    }

    public static string? TryResolveLogoPath(string contentRoot, Guid companyId)
    {
        // Returns null when no catalog is saved, the company has no entry, the entry has no path,
        // or the file no longer exists.
        var doc = DesktopLocalCatalog.TryLoad(contentRoot);
        var entry = doc?.CompanyLogos.FirstOrDefault(c => c.CompanyId == companyId);
        if (entry is null || string.IsNullOrWhiteSpace(entry.RelativeLogoPath))
            return null;

        // Forward slashes become the platform separator; a path with a separator is taken relative
        // to the content root, a bare name such as "abc.png" from the logos directory.
        var rel = entry.RelativeLogoPath.Replace('/', Path.DirectorySeparatorChar);
        var absolute = rel.Contains(Path.DirectorySeparatorChar, StringComparison.Ordinal)
            ? Path.Combine(contentRoot, rel)
            : Path.Combine(DesktopLocalCatalog.LogosDirectory(contentRoot), rel);
        return File.Exists(absolute) ? absolute : null;
    }

    /// <summary>Re-export logo bytes for one company into the local cache.</summary>
    public static async Task RefreshCompanyLogoAsync(
        LanreRenDbContext db,
        string contentRoot,
        Guid companyId,
        CancellationToken cancellationToken = default)
    {
        // Does not query the table list; apart from fingerprint, size, time and logos, every field
        // is copied from the previous document.
        var databaseFile = DesktopLocalCatalog.ResolveCatalogDatabaseFile(contentRoot);
        var fingerprint = DesktopLocalCatalog.ComputeDatabaseFingerprint(databaseFile);
        var previous = DesktopLocalCatalog.TryLoad(contentRoot);
        var logosDir = DesktopLocalCatalog.LogosDirectory(contentRoot);
        Directory.CreateDirectory(logosDir);

        // Keeps every other company's entry; with no saved document the list starts empty.
        var retained = previous?.CompanyLogos
            .Where(c => c.CompanyId != companyId)
            .ToList() ?? new List<DesktopCompanyLogoCacheEntry>();
        // The old file is removed before a new one is written; this helper reloads the saved
        // document, which still holds the old entry because nothing has been saved yet.
        RemoveCachedLogoFiles(contentRoot, retained, companyId);

        var company = await db.Companies.AsNoTracking()
            .Where(c => c.Id == companyId)
            .Select(c => new { c.Id, c.Code, c.Name, c.LogoAttachmentId })
            .FirstOrDefaultAsync(cancellationToken);

        // If the company is gone or has no logo attachment, its entry stays removed and no file is
        // written.
        if (company?.LogoAttachmentId is Guid attachmentId)
        {
            var store = new DiskAttachmentStore(Path.Combine(
                DesktopWritablePaths.WritableInstallDataRoot(contentRoot), "attachments"));
            var exported = await ExportCompanyLogoAsync(
                db, store, logosDir, company.Id, company.Code, company.Name, attachmentId, cancellationToken);
            if (exported is not null)
                retained.Add(exported);
        }

        // With no previous document, the table count falls back to the number of EF entity types
        // and the schema is marked incomplete.
        var doc = new DesktopLocalCatalogDocument
        {
            CatalogRevision = "2026-09-25.2",
            RefreshedAtUtc = DateTimeOffset.UtcNow,
            DatabaseFingerprint = fingerprint,
            DatabaseBytes = File.Exists(databaseFile)
                ? new FileInfo(databaseFile).Length
                : 0L,
            TableCount = previous?.TableCount ?? db.Model.GetEntityTypes().Count(),
            BootstrapSeedApplied = previous?.BootstrapSeedApplied ?? true,
            SchemaEnsuredComplete = previous?.SchemaEnsuredComplete ?? false,
            Tables = previous?.Tables ?? Array.Empty<string>(),
            SampleTables = previous?.SampleTables ?? Array.Empty<string>(),
            CompanyLogos = retained,
            ActivitySchemaScope = previous?.ActivitySchemaScope ?? ActivitySchemaScopeRules.Scope.Full.Mode,
            FocusedActivityCode = previous?.FocusedActivityCode ?? ActivitySchemaScopeRules.Scope.Full.FocusedActivityCode,
        };
        DesktopLocalCatalog.Save(contentRoot, doc);
    }

    private static void RemoveCachedLogoFiles(
        string contentRoot,
        IReadOnlyList<DesktopCompanyLogoCacheEntry> retained,
        Guid removedCompanyId)
    {
        var previous = DesktopLocalCatalog.TryLoad(contentRoot);
        // Nothing is deleted if the removed company had no entry or no path.
        var dropped = previous?.CompanyLogos.FirstOrDefault(c => c.CompanyId == removedCompanyId);
        if (dropped is null || string.IsNullOrWhiteSpace(dropped.RelativeLogoPath))
            return;

        // A file still named by a retained entry is kept on disk.
        if (retained.Any(c => string.Equals(
                c.RelativeLogoPath, dropped.RelativeLogoPath, StringComparison.OrdinalIgnoreCase)))
        {
            return;
        }

        var rel = dropped.RelativeLogoPath.Replace('/', Path.DirectorySeparatorChar);
        var path = rel.Contains(Path.DirectorySeparatorChar, StringComparison.Ordinal)
            ? Path.Combine(contentRoot, rel)
            : Path.Combine(DesktopLocalCatalog.LogosDirectory(contentRoot), rel);
        // Deletion errors are ignored so that cleanup cannot stop the logo refresh.
        if (File.Exists(path))
        {
            try
            {
                File.Delete(path);
            }
            catch
            {
                // ignore cache cleanup failures
            }
        }
    }

    private static async Task<DesktopCompanyLogoCacheEntry?> ExportCompanyLogoAsync(
        LanreRenDbContext db,
        DiskAttachmentStore store,
        string logosDir,
        Guid companyId,
        string code,
        string name,
        Guid attachmentId,
        CancellationToken cancellationToken)
    {
        var attachment = await db.FileAttachments.AsNoTracking()
            .FirstOrDefaultAsync(a => a.Id == attachmentId, cancellationToken);
        if (attachment is null)
            return null;

        // An attachment without an extension is saved as .png; e.g. logo.jpg becomes the company
        // id as 32 hex digits plus .jpg.
        var ext = Path.GetExtension(attachment.FileName);
        if (string.IsNullOrWhiteSpace(ext))
            ext = ".png";

        var fileName = $"{companyId:N}{ext}";
        var destinationPath = Path.Combine(logosDir, fileName);
        // A missing stored stream or any read or write error returns null, so the caller leaves
        // that company out.
        try
        {
            await using var source = store.Open(attachment.StorageKey);
            if (source is null)
                return null;
            // File.Create overwrites an existing file at this path, so exporting again replaces
            // the old logo.
            await using var fs = File.Create(destinationPath);
            await source.CopyToAsync(fs, cancellationToken);
        }
        catch
        {
            return null;
        }

        // Only the bare file name is stored, so TryResolveLogoPath resolves it against the logos
        // directory.
        return new DesktopCompanyLogoCacheEntry
        {
            CompanyId = companyId,
            Code = code,
            Name = name,
            AttachmentId = attachmentId,
            RelativeLogoPath = fileName,
        };
    }
}
