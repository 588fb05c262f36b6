/*
 * Creates the per-activity isolated tables on SQLite or SQL Anywhere and does nothing on any other
 * provider. Each registry entry gets a config table, a cycle table and six depth tables.
 * ActivitySchemaScopeRules.FilterEntries decides which entries are covered for the requested
 * scope. On SQLite the work is shared through a cached Lazy task per connection and scope and
 * relies on CREATE TABLE IF NOT EXISTS. On SQL Anywhere it runs on every call and checks each
 * table before creating it.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections;
using System.Collections.Concurrent;
using LanreRen.Core.Activity;
using LanreRen.Core.Data;
namespace LanreRen.Infrastructure.Persistence
{
    public static class ActivityIsolatedSchemaBootstrap
    {
        /// <summary>
        /// Keyed by BuildSqliteCacheKey; holds one bootstrap task per database and scope, so
        /// concurrent and later callers await the same work.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Lazy<Task>> SqliteBootstrapTasks = new ConcurrentDictionary<string, Lazy<Task>>(StringComparer.Ordinal);
        /// <summary>
        /// Appended to each entry's TablePrefix to name its depth tables; a prefix of act_ gives
        /// act_status_log, act_doc and so on for all six.
        /// </summary>
        private static readonly string[] DepthSuffixes = new string[]
        {
            "status_log",
            "doc",
            "line",
            "kpi",
            "gate",
            "form"
        };
        public static Task EnsureAsync(LanreRenDbContext db, CancellationToken cancellationToken = default(CancellationToken))
        {
            // This overload covers every registered activity by passing the Full scope.
            return EnsureAsync(db, ActivitySchemaScopeRules.Scope.Full, cancellationToken);
        }
        public static async Task EnsureAsync(LanreRenDbContext db, ActivitySchemaScopeRules.Scope scope, CancellationToken cancellationToken = default(CancellationToken))
        {
            // SQL Anywhere is tested first, so while its session is enabled that path wins even
            // over a SQLite provider, matching UsesSqliteSyntax.
            if (SqlAnywhereSession.Enabled)
            {
                await EnsureSqlAnywhereAsync(db, scope, cancellationToken);
                return;
            }
            if (!db.Database.IsSqlite())
            {
                return;
            }
            string cacheKey = BuildSqliteCacheKey(db, scope);
            // ExecutionAndPublication lets only one caller start EnsureSqliteAsync for a key. The
            // task captures that first caller's db, and later callers with the same key wait on it
            // instead of using their own context.
            Lazy<Task> bootstrap = SqliteBootstrapTasks.GetOrAdd(cacheKey, _ => new Lazy<Task>(() => EnsureSqliteAsync(db, scope), LazyThreadSafetyMode.ExecutionAndPublication));
            try
            {
                // The caller's token cancels only this wait, not the shared bootstrap, which runs
                // with CancellationToken.None.
                await bootstrap.Value.WaitAsync(cancellationToken);
            }
            catch
            {
                // Removing the exact pair drops the entry only while it still holds this Lazy.
                // After a failure or a cancelled wait, the next call therefore starts a fresh
                // bootstrap, and a newer entry is left alone.
                SqliteBootstrapTasks.TryRemove(new KeyValuePair<string, Lazy<Task>>(cacheKey, bootstrap));
                throw;
            }
        }
        private static async Task EnsureSqliteAsync(LanreRenDbContext db, ActivitySchemaScopeRules.Scope scope)
        {
            // Entries are handled one at a time, and for each entry the config, cycle and depth
            // tables are created in that order.
            IEnumerator<ActivityPerCodeIsolationRegistry.Entry> enumerator = ActivitySchemaScopeRules.FilterEntries(ActivityPerCodeIsolationRegistry.Entries, scope).GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    ActivityPerCodeIsolationRegistry.Entry entry = enumerator.Current;
                    await EnsureSqliteConfigTableAsync(db, entry, CancellationToken.None);
                    await EnsureSqliteCycleTableAsync(db, entry, CancellationToken.None);
                    await EnsureSqliteDepthTablesAsync(db, entry, CancellationToken.None);
                }
            }
            finally
            {
                enumerator.Dispose();
            }
        }
        private static string BuildSqliteCacheKey(LanreRenDbContext db, ActivitySchemaScopeRules.Scope scope)
        {
            System.Data.Common.DbConnection dbConnection = db.Database.GetDbConnection();
            // The key combines the connection string, the data source, the scope mode and the
            // focused code (empty when there is none), so the same database under another scope is
            // bootstrapped separately.
            return dbConnection.ConnectionString + "|" + dbConnection.DataSource + "|" + scope.Mode + "|" + (scope.FocusedActivityCode ?? string.Empty);
        }
        /// <summary>
        /// True when either provider that has a bootstrap path here is active.
        /// </summary>
        public static bool SupportsIsolatedPersistence(LanreRenDbContext db)
        {
            return SqlAnywhereSession.Enabled || db.Database.IsSqlite();
        }
        public static bool UsesSqliteSyntax(LanreRenDbContext db)
        {
            // False under SQL Anywhere even on a SQLite provider, because EnsureAsync then takes
            // the SQL Anywhere path.
            return db.Database.IsSqlite() && !SqlAnywhereSession.Enabled;
        }
        private static async Task EnsureSqlAnywhereAsync(LanreRenDbContext db, ActivitySchemaScopeRules.Scope scope, CancellationToken cancellationToken)
        {
            IEnumerator<ActivityPerCodeIsolationRegistry.Entry> enumerator = ActivitySchemaScopeRules.FilterEntries(ActivityPerCodeIsolationRegistry.Entries, scope).GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    ActivityPerCodeIsolationRegistry.Entry entry = enumerator.Current;
                    await EnsureSqlAnywhereConfigTableAsync(db, entry, cancellationToken);
                    await EnsureSqlAnywhereCycleTableAsync(db, entry, cancellationToken);
                    await EnsureSqlAnywhereDepthTablesAsync(db, entry, cancellationToken);
                }
            }
            finally
            {
                enumerator.Dispose();
            }
        }
        private static Task EnsureSqliteConfigTableAsync(LanreRenDbContext db, ActivityPerCodeIsolationRegistry.Entry entry, CancellationToken ct)
        {
            string configTable = entry.ConfigTable;
            // One config row per company and activity code, enforced by the composite primary key;
            // ids and timestamps are stored as TEXT.
            string sql = "CREATE TABLE IF NOT EXISTS \"" + configTable + "\" (\r\n    \"company_id\" TEXT NOT NULL,\r\n    \"activity_code\" TEXT NOT NULL,\r\n    \"config_json\" TEXT,\r\n    \"updated_at\" TEXT,\r\n    PRIMARY KEY (\"company_id\", \"activity_code\")\r\n)";
            return db.Database.ExecuteSqlRawAsync(sql, new object[0], ct);
        }
        private static Task EnsureSqliteCycleTableAsync(LanreRenDbContext db, ActivityPerCodeIsolationRegistry.Entry entry, CancellationToken ct)
        {
            string cycleTable = entry.CycleTable;
            // Cycle rows have their own text id; company, activity code, cycle key, state and
            // creation time are required, and the payload is optional.
            string sql = "CREATE TABLE IF NOT EXISTS \"" + cycleTable + "\" (\r\n    \"id\" TEXT NOT NULL PRIMARY KEY,\r\n    \"company_id\" TEXT NOT NULL,\r\n    \"activity_code\" TEXT NOT NULL,\r\n    \"cycle_key\" TEXT NOT NULL,\r\n    \"state\" TEXT NOT NULL,\r\n    \"payload_json\" TEXT,\r\n    \"created_at\" TEXT NOT NULL\r\n)";
            return db.Database.ExecuteSqlRawAsync(sql, new object[0], ct);
        }
        private static async Task EnsureSqlAnywhereConfigTableAsync(LanreRenDbContext db, ActivityPerCodeIsolationRegistry.Entry entry, CancellationToken cancellationToken)
        {
            // This DDL has no IF NOT EXISTS, so this existence check is what keeps a second run
            // from failing on a table that already exists.
            if (!(await SchemaBootstrapper.TableExistsForUpgradeAsync(db, entry.ConfigTable, cancellationToken)))
            {
                string configTable = entry.ConfigTable;
                string sql = "CREATE TABLE " + configTable + " (\r\n    company_id char(36) NOT NULL,\r\n    activity_code varchar(64) NOT NULL,\r\n    config_json long varchar NULL,\r\n    updated_at timestamp NULL,\r\n    PRIMARY KEY (company_id, activity_code)\r\n)";
                await db.Database.ExecuteSqlRawAsync(sql, new object[0], cancellationToken);
            }
        }
        private static async Task EnsureSqlAnywhereCycleTableAsync(LanreRenDbContext db, ActivityPerCodeIsolationRegistry.Entry entry, CancellationToken cancellationToken)
        {
            if (!(await SchemaBootstrapper.TableExistsForUpgradeAsync(db, entry.CycleTable, cancellationToken)))
            {
                string cycleTable = entry.CycleTable;
                // Same columns as the SQLite cycle table, with ids as char(36) and bounded varchar
                // widths.
                string sql = "CREATE TABLE " + cycleTable + " (\r\n    id char(36) NOT NULL PRIMARY KEY,\r\n    company_id char(36) NOT NULL,\r\n    activity_code varchar(64) NOT NULL,\r\n    cycle_key varchar(128) NOT NULL,\r\n    state varchar(32) NOT NULL,\r\n    payload_json long varchar NULL,\r\n    created_at timestamp NOT NULL\r\n)";
                await db.Database.ExecuteSqlRawAsync(sql, new object[0], cancellationToken);
            }
        }
        private static async Task EnsureSqliteDepthTablesAsync(LanreRenDbContext db, ActivityPerCodeIsolationRegistry.Entry entry, CancellationToken ct)
        {
            // Each of the six suffixes gives one table with the same four-column layout.
            foreach (string suffix in DepthSuffixes)
            {
                string table = entry.TablePrefix + suffix;
                string sql = "CREATE TABLE IF NOT EXISTS \"" + table + "\" (\r\n    \"id\" TEXT NOT NULL PRIMARY KEY,\r\n    \"company_id\" TEXT NOT NULL,\r\n    \"activity_code\" TEXT NOT NULL,\r\n    \"payload_json\" TEXT\r\n)";
                await db.Database.ExecuteSqlRawAsync(sql, new object[0], ct);
            }
        }
        private static async Task EnsureSqlAnywhereDepthTablesAsync(LanreRenDbContext db, ActivityPerCodeIsolationRegistry.Entry entry, CancellationToken cancellationToken)
        {
            foreach (string suffix in DepthSuffixes)
            {
                string table = entry.TablePrefix + suffix;
                // Each depth table is checked on its own, so a partly created set is completed on
                // the next call.
                if (!(await SchemaBootstrapper.TableExistsForUpgradeAsync(db, table, cancellationToken)))
                {
                    string text = "CREATE TABLE " + table + " (\r\n    id char(36) NOT NULL PRIMARY KEY,\r\n    company_id char(36) NOT NULL,\r\n    activity_code varchar(64) NOT NULL,\r\n    payload_json long varchar NULL\r\n)";
                    await db.Database.ExecuteSqlRawAsync(text, new object[0], cancellationToken);
                }
            }
        }
    }
}
