/*
 * Compares the EF Core model with the live database and adds only what is missing: whole tables
 * that do not exist, and columns missing from tables that do. PreviewAsync and ApplyAsync both
 * start from DiffAsync. Preview only reports the difference. Apply runs CREATE TABLE for each
 * missing table, then ALTER ... ADD for each missing column, and records the run in the
 * schema_upgrades history table. SQL text follows a dialect chosen by DialectOf. Every generated
 * statement passes SchemaUpgradeRules.GuardSql before it is executed. No existing table or column
 * is changed or dropped.
 */
using System.Text.Json;
using LanreRen.Core.Data;
using LanreRen.Core.Desktop;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace LanreRen.Infrastructure.Persistence;

/// <summary>自动升级 — 以 EF Core 模型为基准增量建表/补列，不覆盖已有数据、不删改用户表。</summary>
public static class SchemaUpgrader
{
    /// <summary>依据当前模型与现库的差异，生成不执行的升级计划。</summary>
    public static async Task<SchemaUpgradeReport> PreviewAsync(LanreRenDbContext db, CancellationToken cancellationToken = default)
    {
        // Nothing is executed here, so the added-table and added-column lists stay empty. The
        // pending count is missing tables plus missing columns: for example, 2 tables and 3
        // columns report 5.
        var diff = await DiffAsync(db, cancellationToken);
        // LastRunAsync yields null while schema_upgrades does not exist, so a database that has
        // never been upgraded previews with no previous run.
        var last = await LastRunAsync(db, cancellationToken);
        return new SchemaUpgradeReport(
            "2026.09.09-doc-0138",
            ProviderOf(db),
            diff.Tables,
            diff.Columns,
            [],
            [],
            last,
            diff.Tables.Count + diff.Columns.Count,
            DataPreserved: true);
    }

    /// <summary>执行升级：先创建表（不存在），再补缺列（ALTER ADD，仅末尾新增，不改不删）。</summary>
    public static async Task<SchemaUpgradeReport> ApplyAsync(LanreRenDbContext db, CancellationToken cancellationToken = default)
    {
        // The diff is recomputed rather than taken from an earlier preview, so it reflects the
        // database as it is at apply time.
        var diff = await DiffAsync(db, cancellationToken);
        var addedTables = new List<string>();
        var addedColumns = new List<string>();
        var dialect = DialectOf(db);

        // Tables are created before columns are added. The column list only covers tables that
        // already exist, because a missing table's CreateSql already contains all of its model
        // columns.
        foreach (var table in diff.Tables)
        {
            // CreateSql 由模型生成（带类型与默认非空），表名/列名已经白名单校验。
            var sql = table.CreateSql;
            SchemaUpgradeRules.GuardSql(sql);
            await db.Database.ExecuteSqlRawAsync(sql, cancellationToken);
            // A name is recorded only after its statement succeeds. If a statement throws, the
            // exception propagates, earlier statements stay applied, and no history row is
            // written.
            addedTables.Add(table.Name);
        }
        foreach (var column in diff.Columns)
        {
            var sql = AlterAddSql(dialect, column.Table, column.Column, column.Definition);
            SchemaUpgradeRules.GuardSql(sql);
            await db.Database.ExecuteSqlRawAsync(sql, cancellationToken);
            addedColumns.Add($"{column.Table}.{column.Column}");
        }

        // When nothing was pending, the history table is neither created nor written to. The
        // report returns the last recorded run and a pending count of 0.
        if (addedTables.Count == 0 && addedColumns.Count == 0)
        {
            var already = await LastRunAsync(db, cancellationToken);
            return new SchemaUpgradeReport("2026.09.09-doc-0138", ProviderOf(db), diff.Tables, diff.Columns,
                addedTables, addedColumns, already, 0, DataPreserved: true);
        }

        // The history table is created only on a run that actually changed something. It must
        // exist before SaveChanges inserts the row through SchemaUpgradeRuns.
        await EnsureHistoryTableAsync(db, dialect, cancellationToken);
        var run = new SchemaUpgradeRun
        {
            Id = Guid.NewGuid(),
            AppliedAt = DateTimeOffset.UtcNow,
            ProgramSchema = "2026.09.09-doc-0138",
            Provider = ProviderOf(db),
            AddedTablesJson = JsonSerializer.Serialize(addedTables),
            AddedColumnsJson = JsonSerializer.Serialize(addedColumns),
            PendingBefore = diff.Tables.Count + diff.Columns.Count,
            Notes = "additive only; no drop",
        };
        db.SchemaUpgradeRuns.Add(run);
        await db.SaveChangesAsync(cancellationToken);

        // After a successful apply the pending count is reported as 0, and the new run is returned
        // as the latest run.
        return new SchemaUpgradeReport("2026.09.09-doc-0138", run.Provider, diff.Tables, diff.Columns,
            addedTables, addedColumns, run, 0, DataPreserved: true);
    }

    /// <summary>
    /// Holds the missing tables (with their full CREATE statements) and the missing columns of
    /// existing tables.
    /// </summary>
    private sealed record SchemaDiff(List<PendingTable> Tables, List<PendingColumn> Columns);

    private static async Task<SchemaDiff> DiffAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        var dialect = DialectOf(db);
        var tables = new List<PendingTable>();
        var columns = new List<PendingColumn>();

        foreach (var entityType in db.Model.GetEntityTypes())
        {
            // Owned entity types are skipped, so none of their columns are diffed or created here.
            if (entityType.IsOwned())
            {
                continue;
            }
            var table = entityType.GetTableName();
            // A blank table name, or one that fails IsSafeIdentifier, makes the whole entity type
            // be skipped silently: it is neither created nor patched.
            if (string.IsNullOrWhiteSpace(table) || !WindowsInstallRules.IsSafeIdentifier(table))
            {
                continue;
            }
            // The store identifier resolves each property's column name for this specific table. A
            // property that yields no name, or a name failing the identifier check, is dropped
            // from the column list.
            var store = StoreObjectIdentifier.Table(table, entityType.GetSchema());
            var modelColumns = entityType.GetProperties()
                .Select(property =>
                {
                    var name = property.GetColumnName(store);
                    return name != null && WindowsInstallRules.IsSafeIdentifier(name)
                        ? new PendingColumn(table, name, ColumnDefinition(property, dialect))
                        : null;
                })
                .Where(column => column is not null)
                .Cast<PendingColumn>()
                .ToList();

            // When the table is missing, its columns are not checked one by one. They all go into
            // the CREATE statement instead.
            var exists = await TableExistsAsync(db, table, cancellationToken);
            if (!exists)
            {
                // CreateSql 须带上已知列与模型主键声明，否则 EF 首次物化该表时因缺 PRIMARY KEY 报 SQLITE_ERROR。
                var pkColumns = entityType.FindPrimaryKey()
                    ?.Properties
                    .Select(property => property.GetColumnName(store))
                    .Where(name => name is not null && WindowsInstallRules.IsSafeIdentifier(name!))
                    .Cast<string>()
                    .ToArray() ?? Array.Empty<string>();
                // Primary-key columns are filtered the same way as ordinary columns. If none
                // survive, CreateTableSql emits no PRIMARY KEY clause.
                tables.Add(new PendingTable(table, CreateTableSql(dialect, table, modelColumns, pkColumns)));
                continue;
            }
            foreach (var column in modelColumns)
            {
                // Issues one existence query per model column of every existing table.
                if (!await ColumnExistsAsync(db, column.Table, column.Column, cancellationToken))
                {
                    columns.Add(column);
                }
            }
        }
        return new SchemaDiff(tables, columns);
    }

    /// <summary>系统表 schema_upgrades：记录每次应用的时间、版本与新增项。</summary>
    private static async Task EnsureHistoryTableAsync(LanreRenDbContext db, string dialect, CancellationToken cancellationToken)
    {
        // Returns early when the table already exists. Otherwise it creates a fixed table whose
        // columns match the fields of SchemaUpgradeRun.
        if (await TableExistsAsync(db, "schema_upgrades", cancellationToken))
        {
            return;
        }
        // The "sa" dialect takes the default branch.
        var sql = dialect switch
        {
            "mysql" => "CREATE TABLE `schema_upgrades` (\n  `Id` char(36) NOT NULL,\n  `AppliedAt` datetime(6) NOT NULL,\n  `ProgramSchema` varchar(64) NOT NULL,\n  `Provider` varchar(32) NOT NULL,\n  `AddedTablesJson` longtext NOT NULL,\n  `AddedColumnsJson` longtext NOT NULL,\n  `PendingBefore` int NOT NULL,\n  `Notes` longtext NOT NULL,\n  PRIMARY KEY (`Id`)\n) ENGINE=InnoDB",
            "sqlite" => "CREATE TABLE \"schema_upgrades\" (\n  \"Id\" TEXT NOT NULL,\n  \"AppliedAt\" TEXT NOT NULL,\n  \"ProgramSchema\" TEXT NOT NULL,\n  \"Provider\" TEXT NOT NULL,\n  \"AddedTablesJson\" TEXT NOT NULL,\n  \"AddedColumnsJson\" TEXT NOT NULL,\n  \"PendingBefore\" INTEGER NOT NULL,\n  \"Notes\" TEXT NOT NULL,\n  PRIMARY KEY (\"Id\")\n)",
            _ => "CREATE TABLE \"schema_upgrades\" (\n  \"Id\" VARCHAR(36) NOT NULL,\n  \"AppliedAt\" TIMESTAMP NOT NULL,\n  \"ProgramSchema\" VARCHAR(64) NOT NULL,\n  \"Provider\" VARCHAR(32) NOT NULL,\n  \"AddedTablesJson\" LONG VARCHAR NOT NULL,\n  \"AddedColumnsJson\" LONG VARCHAR NOT NULL,\n  \"PendingBefore\" INTEGER NOT NULL,\n  \"Notes\" LONG VARCHAR NOT NULL,\n  PRIMARY KEY (\"Id\")\n)",
        };
        SchemaUpgradeRules.GuardSql(sql);
        await db.Database.ExecuteSqlRawAsync(sql, cancellationToken);
    }

    private static async Task<SchemaUpgradeRun?> LastRunAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (!await TableExistsAsync(db, "schema_upgrades", cancellationToken))
        {
            return null;
        }
        // All history rows are loaded and sorted in memory. The newest by AppliedAt is returned,
        // or null when the table is empty.
        return (await db.SchemaUpgradeRuns.AsNoTracking().ToListAsync(cancellationToken))
            .OrderByDescending(row => row.AppliedAt)
            .FirstOrDefault();
    }

    /// <summary>
    /// For example, with sqlite, table notes, a non-null int Id (the key) and a nullable string
    /// Title, this produces CREATE TABLE "notes" ("Id" INTEGER NOT NULL DEFAULT 0, "Title" TEXT
    /// NULL, PRIMARY KEY ("Id")).
    /// </summary>
    private static string CreateTableSql(string dialect, string table, IReadOnlyList<PendingColumn> columns, IReadOnlyList<string> pk)
    {
        var defs = string.Join(", ", columns.Select(column => $"{Quote(dialect, column.Column)} {column.Definition}"));
        if (pk.Count > 0)
        {
            defs += $", PRIMARY KEY ({string.Join(", ", pk.Select(name => Quote(dialect, name)))})";
        }
        var sql = dialect == "mysql"
            ? $"CREATE TABLE {Quote(dialect, table)} ({defs}) ENGINE=InnoDB"
            : $"CREATE TABLE {Quote(dialect, table)} ({defs})";
        SchemaUpgradeRules.GuardSql(sql);
        return sql;
    }

    private static string AlterAddSql(string dialect, string table, string column, string definition)
    {
        // MySQL spells the statement ADD COLUMN; the other dialects use ADD without the keyword.
        // For example: ALTER TABLE `notes` ADD COLUMN `Title` longtext NULL.
        var sql = dialect == "mysql"
            ? $"ALTER TABLE {Quote(dialect, table)} ADD COLUMN {Quote(dialect, column)} {definition}"
            : $"ALTER TABLE {Quote(dialect, table)} ADD {Quote(dialect, column)} {definition}";
        SchemaUpgradeRules.GuardSql(sql);
        return sql;
    }

    private static string ColumnDefinition(IProperty property, string dialect)
    {
        var type = StoreType(property, dialect);
        // Nullable columns get NULL and no default. A non-null column always gets a DEFAULT, so
        // rows that already exist receive a value when the column is added.
        if (property.IsNullable)
        {
            return $"{type} NULL";
        }
        return $"{type} NOT NULL DEFAULT {DefaultLiteral(property, dialect)}";
    }

    private static string StoreType(IProperty property, string dialect)
    {
        var declared = property.GetColumnType();
        // A column type declared in the model is used as written, except on SQLite, where the type
        // is always derived from the stored CLR type.
        if (!string.IsNullOrWhiteSpace(declared) && dialect != "sqlite")
        {
            return declared;
        }
        var clr = StoredClrType(property, dialect);
        var max = property.GetMaxLength();
        if (clr == typeof(string))
        {
            // Strings with a max length from 1 to 32767 get a sized type. For example, MaxLength
            // 200 on MySQL gives varchar(200), while 40000 or no length gives longtext. SQLite
            // always gets TEXT.
            if (max is > 0 and <= 32767)
            {
                return dialect switch { "mysql" => $"varchar({max})", "sqlite" => "TEXT", _ => $"VARCHAR({max})" };
            }
            return dialect switch { "mysql" => "longtext", "sqlite" => "TEXT", _ => "LONG VARCHAR" };
        }
        if (clr == typeof(Guid))
        {
            return dialect switch { "mysql" => "char(36)", "sqlite" => "TEXT", _ => "VARCHAR(36)" };
        }
        if (clr == typeof(bool))
        {
            return dialect switch { "mysql" => "tinyint(1)", "sqlite" => "INTEGER", _ => "INTEGER" };
        }
        // byte, short and int all map to the same integer type.
        if (clr == typeof(byte) || clr == typeof(short) || clr == typeof(int))
        {
            return dialect == "mysql" ? "int" : "INTEGER";
        }
        if (clr == typeof(long))
        {
            return dialect == "sqlite" ? "INTEGER" : "BIGINT";
        }
        if (clr == typeof(decimal))
        {
            return "DECIMAL(18,6)";
        }
        if (clr == typeof(double) || clr == typeof(float))
        {
            return dialect == "sqlite" ? "REAL" : "DOUBLE";
        }
        if (clr == typeof(DateTime) || clr == typeof(DateTimeOffset) || clr == typeof(DateOnly))
        {
            return dialect switch { "mysql" => "datetime(6)", "sqlite" => "TEXT", _ => "TIMESTAMP" };
        }
        if (clr == typeof(byte[]))
        {
            return dialect switch { "mysql" => "longblob", "sqlite" => "BLOB", _ => "LONG BINARY" };
        }
        // Any type not matched above is stored as text.
        return dialect switch { "mysql" => "longtext", "sqlite" => "TEXT", _ => "LONG VARCHAR" };
    }

    private static string DefaultLiteral(IProperty property, string dialect)
    {
        // Uses the same stored type as StoreType, so the default's kind always matches the
        // column's type.
        var clr = StoredClrType(property, dialect);
        if (clr == typeof(string))
        {
            return "''";
        }
        if (clr == typeof(Guid))
        {
            return "'00000000-0000-0000-0000-000000000000'";
        }
        if (clr == typeof(bool) || clr == typeof(byte) || clr == typeof(short) || clr == typeof(int)
            || clr == typeof(long) || clr == typeof(decimal) || clr == typeof(double) || clr == typeof(float))
        {
            return "0";
        }
        if (clr == typeof(DateTime) || clr == typeof(DateTimeOffset))
        {
            // Date and time columns default to the current timestamp, in each dialect's own
            // spelling.
            return dialect switch { "mysql" => "CURRENT_TIMESTAMP(6)", "sqlite" => "CURRENT_TIMESTAMP", _ => "CURRENT TIMESTAMP" };
        }
        return dialect == "sqlite" ? "''" : "''";
    }

    /// <summary>
    /// The CLR type a column holds. On SQLite that is the value converter's provider type, so a
    /// DateTimeOffset stored as ticks gets an INTEGER column with the constant default 0.
    /// </summary>
    private static Type StoredClrType(IProperty property, string dialect)
    {
        // On SQLite, a value converter's provider type replaces the model type. The nullable
        // wrapper is then stripped, so int? maps the same way as int.
        var type = dialect == "sqlite" ? property.GetValueConverter()?.ProviderClrType ?? property.ClrType : property.ClrType;
        return Nullable.GetUnderlyingType(type) ?? type;
    }

    private static string Quote(string dialect, string name)
    {
        return dialect == "mysql" ? $"`{name}`" : $"\"{name}\"";
    }

    private static string DialectOf(LanreRenDbContext db)
    {
        // The SQL Anywhere session flag is checked first. After that, any provider other than
        // MySQL is treated as sqlite.
        if (SqlAnywhereSession.Enabled)
        {
            return "sa";
        }
        return db.Database.IsMySql() ? "mysql" : "sqlite";
    }

    private static string ProviderOf(LanreRenDbContext db)
    {
        // Mirrors DialectOf but returns the provider name stored in reports and history rows.
        if (SqlAnywhereSession.Enabled)
        {
            return "SqlAnywhere";
        }
        return db.Database.IsMySql() ? "MySql" : "Sqlite";
    }

    private static async Task<bool> TableExistsAsync(LanreRenDbContext db, string table, CancellationToken cancellationToken)
    {
        return await SchemaBootstrapper.TableExistsForUpgradeAsync(db, table, cancellationToken);
    }

    private static async Task<bool> ColumnExistsAsync(LanreRenDbContext db, string table, string column, CancellationToken cancellationToken)
    {
        // Opens the context's connection when it is not already open, and leaves it open
        // afterwards.
        var connection = db.Database.GetDbConnection();
        if (connection.State != System.Data.ConnectionState.Open)
        {
            await connection.OpenAsync(cancellationToken);
        }
        await using var command = connection.CreateCommand();
        if (SqlAnywhereSession.Enabled)
        {
            // SQL Anywhere uses positional ? placeholders, so parameters are added unnamed, and in
            // the same order as the placeholders. UPPER on both sides makes the match
            // case-insensitive.
            command.CommandText = "SELECT COUNT(1)\n" +
                "FROM SYS.SYSTABLE t JOIN SYS.SYSCOLUMN c ON c.table_id = t.table_id\n" +
                "WHERE UPPER(t.table_name) = UPPER(?) AND UPPER(c.column_name) = UPPER(?)";
            Add(command, table);
            Add(command, column);
        }
        else if (db.Database.IsSqlite())
        {
            command.CommandText = "SELECT COUNT(1) FROM pragma_table_info($table) WHERE name = $column";
            Add(command, table, "$table");
            Add(command, column, "$column");
        }
        else if (db.Database.IsMySql())
        {
            // DATABASE() restricts the match to the connection's current schema, so same-named
            // tables in other schemas are ignored.
            command.CommandText = "SELECT COUNT(1) FROM information_schema.columns WHERE table_schema = DATABASE() AND table_name = @table AND column_name = @column";
            Add(command, table, "@table");
            Add(command, column, "@column");
        }
        else
        {
            // This branch applies no schema filter, so a matching table in any schema counts.
            command.CommandText = "SELECT COUNT(1) FROM information_schema.columns WHERE table_name = @table AND column_name = @column";
            Add(command, table, "@table");
            Add(command, column, "@column");
        }
        var value = await command.ExecuteScalarAsync(cancellationToken);
        // Convert.ToInt64 accepts whichever numeric type the provider returns for COUNT.
        return Convert.ToInt64(value) > 0;
    }

    private static void Add(System.Data.Common.DbCommand command, object value, string? name = null)
    {
        // The name is optional: it is left unset for providers that bind parameters by position.
        var parameter = command.CreateParameter();
        if (name is not null)
        {
            parameter.ParameterName = name;
        }
        parameter.Value = value;
        command.Parameters.Add(parameter);
    }
}
