/*
 * Chooses an EF Core database provider, either from a configured name or from the text of the
 * connection string, and applies it to DbContext options. Normalize maps aliases onto the
 * canonical constants. Infer guesses the engine through keyword tests in a fixed order. Resolve
 * prefers the configured name and falls back to Infer. Use switches on the resolved name to call
 * the matching provider extension, and also sets the static SqlAnywhereSession flag and
 * connection. AddLanreRenDatabase resolves once at registration, records a masked connection in a
 * DatabaseRuntime singleton, and registers the context so that every options build goes back
 * through Use.
 */
using System.Data.Common;
using System.Data.Odbc;
using System.Text.RegularExpressions;
using IBM.EntityFrameworkCore;
using LanreRen.Infrastructure.Seed;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;
using Pomelo.EntityFrameworkCore.MySql.Infrastructure;
using Oracle.EntityFrameworkCore;
using Npgsql;
using Npgsql.EntityFrameworkCore.PostgreSQL;

namespace LanreRen.Infrastructure.Persistence;

public static class DatabaseProvider
{
    /// <summary>
    /// These are the canonical names that Normalize returns for known aliases and that the switch
    /// in Use matches exactly.
    /// </summary>
    public const string SqlAnywhere = "SqlAnywhere";
    public const string MySql = "MySql";
    public const string MariaDb = "MariaDb";
    public const string SqlServer = "SqlServer";
    public const string PostgreSql = "PostgreSql";
    public const string Oracle = "Oracle";
    public const string Db2 = "Db2";
    public const string Sqlite = "Sqlite";

    /// <summary>Server-class engines the product supports.</summary>
    public static readonly string[] ServerEngines =
    {
        SqlAnywhere,
        MySql,
        MariaDb,
        SqlServer,
        PostgreSql,
        Oracle,
        Db2
    };

    /// <summary>
    /// Null or blank input becomes an empty string and yields false. The comparison ignores case,
    /// and Sqlite is absent from ServerEngines, so it is never reported as a server engine.
    /// </summary>
    public static bool IsServerEngine(string? provider) =>
        ServerEngines.Contains(Normalize(provider) ?? string.Empty, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// A null, empty or whitespace-only configured name normalizes to null, and only then is the
    /// engine inferred from the connection string.
    /// </summary>
    public static string Resolve(string connection, string? configured)
    {
        return Normalize(configured) ?? Infer(connection);
    }

    public static void Use(DbContextOptionsBuilder options, string connection, string? configured, string? ibmServerType = null)
    {
        var resolved = Resolve(connection, configured);
        // This is set on every call, true only for SQL Anywhere, so a later Use for another engine
        // switches the shared session flag off again.
        SqlAnywhereSession.Enabled = resolved == SqlAnywhere;
        switch (resolved)
        {
            case SqlAnywhere:
                SqlAnywhereSession.OdbcConnection = connection;
                // SQL Anywhere runs over ODBC, which EF Core has no provider for — the
                // connection and database creator are therefore swapped for ODBC-backed
                // ones.
                options.UseSqlite("Data Source=:memory:");
                options.ReplaceService<IRelationalConnection, SqlAnywhereRelationalConnection>();
                options.ReplaceService<IRelationalDatabaseCreator, SqlAnywhereDatabaseCreator>();
                options.ReplaceService<IRelationalTypeMappingSource, SqlAnywhereTypeMappingSource>();
                options.AddInterceptors(new SqlAnywhereCommandInterceptor());
                break;
            case MySql:
                // A fixed version is parsed rather than auto-detected, so configuring the options
                // opens no connection to the server.
                options.UseMySql(connection, ServerVersion.Parse("8.0.31-mysql"));
                break;
            case MariaDb:
                // MariaDB also goes through the Pomelo provider, with schema names in the model
                // ignored rather than mapped.
                options.UseMySql(connection, ServerVersion.Parse("10.10.2-mariadb"), mySql =>
                    mySql.SchemaBehavior(MySqlSchemaBehavior.Ignore));
                break;
            case SqlServer:
                options.UseSqlServer(connection);
                break;
            case PostgreSql:
                options.UseNpgsql(connection);
                break;
            case Oracle:
                options.UseOracle(connection);
                break;
            case Db2:
                // A null or unrecognised ibmServerType falls back to LUW in ParseIbmServer.
                options.UseDb2(connection, db2 => db2.SetServerInfo(
                    ParseIbmServer(ibmServerType), IBMDBServerVersion.Common));
                break;
            case Sqlite:
                options.UseSqlite(connection);
                break;
            default:
                // This is reached only when Normalize passed an unrecognised name through
                // unchanged, because Infer throws rather than return an unknown value. The message
                // quotes the configured text.
                throw new InvalidOperationException(
                    $"Unsupported database provider '{configured}'. Supported server engines: {string.Join(", ", ServerEngines)}.");
        }
    }

    /// <summary>
    /// The resolved name is handed to Use as the configured value, so Normalize returns it
    /// unchanged and Infer does not run again per context.
    /// </summary>
    public static IServiceCollection AddLanreRenDatabase(
        this IServiceCollection services,
        string connection,
        string provider,
        string? ibmServerType = null)
    {
        var resolved = Resolve(connection, provider);
        // Mask hides password values before the connection string is stored in the runtime
        // singleton.
        services.AddSingleton(new DatabaseRuntime(resolved, Mask(connection), IsServerEngine(resolved)));
        services.AddDbContext<LanreRenDbContext>(options => Use(options, connection, resolved, ibmServerType));
        return services;
    }

    /// <summary>
    /// The order of the tests decides ties, and every match ignores case. For example, "Data
    /// Source=app.db" returns Sqlite before the Oracle test sees its Data Source=. A string holding
    /// Server=, Database= and Uid= returns Db2 before the MySql test is reached. If no test
    /// matches, the method throws instead of guessing.
    /// </summary>
    public static string Infer(string connection)
    {
        var c = connection;
        if (c.Contains("SQL Anywhere", StringComparison.OrdinalIgnoreCase)
            || c.Contains("ENG=", StringComparison.OrdinalIgnoreCase)
            || c.Contains("DBF=", StringComparison.OrdinalIgnoreCase)
            || c.Contains("DBN=", StringComparison.OrdinalIgnoreCase))
            return SqlAnywhere;

        // Development/bootstrap connections use an explicit database file path,
        // not a remote provider connection string.
        if (c.Contains(".db", StringComparison.OrdinalIgnoreCase)
            && !c.Contains("Initial Catalog", StringComparison.OrdinalIgnoreCase)
            && !c.Contains("User Id=", StringComparison.OrdinalIgnoreCase)
            && !c.Contains("DBF=", StringComparison.OrdinalIgnoreCase))
            return Sqlite;

        // For example, "User Id=u;Password=p;Data Source=host:1521/ORCL" returns Oracle, because
        // it has User Id= and Data Source= but no Initial Catalog.
        if (c.Contains("User Id=", StringComparison.OrdinalIgnoreCase)
            && !c.Contains("Initial Catalog", StringComparison.OrdinalIgnoreCase)
            && (c.Contains("Data Source=", StringComparison.OrdinalIgnoreCase)
                || c.Contains(":1521", StringComparison.OrdinalIgnoreCase)))
            return Oracle;

        if (c.Contains("CurrentSchema=", StringComparison.OrdinalIgnoreCase)
            || c.Contains("Port=50000", StringComparison.OrdinalIgnoreCase)
            || c.Contains(":50000", StringComparison.OrdinalIgnoreCase)
            || (c.Contains("UID=", StringComparison.OrdinalIgnoreCase)
                && c.Contains("Database=", StringComparison.OrdinalIgnoreCase)
                && c.Contains("Server=", StringComparison.OrdinalIgnoreCase)))
            return Db2;

        if (c.Contains("Host=", StringComparison.OrdinalIgnoreCase)
            && c.Contains("Username=", StringComparison.OrdinalIgnoreCase))
            return PostgreSql;

        if (c.Contains("Initial Catalog", StringComparison.OrdinalIgnoreCase)
            || c.Contains("Trusted_Connection", StringComparison.OrdinalIgnoreCase)
            || c.Contains("TrustServerCertificate", StringComparison.OrdinalIgnoreCase))
            return SqlServer;

        // Tested ahead of the bare MySql fallthrough: a MariaDB connection string
        // names the port or the engine explicitly.
        if (c.Contains("Port=3307", StringComparison.OrdinalIgnoreCase)
            || c.Contains("mariadb", StringComparison.OrdinalIgnoreCase))
            return MariaDb;

        // This is the last fallback: any remaining string with Server= or port 3306 is taken as
        // MySQL.
        if (c.Contains("Server=", StringComparison.OrdinalIgnoreCase)
            || c.Contains("Port=3306", StringComparison.OrdinalIgnoreCase))
            return MySql;

        throw new InvalidOperationException(
            "Cannot infer database provider from the connection string. Set Database:Provider.");
    }

    /// <summary>
    /// Input is trimmed, and the listed spellings match case-sensitively. Null, empty and
    /// whitespace all give null. Any other text comes back trimmed but otherwise unchanged, for
    /// example "MYSQL".
    /// </summary>
    public static string? Normalize(string? provider)
    {
        return provider?.Trim() switch
        {
            "" => null,
            "sa" or "sybase" or "sqlanywhere" or "SQLAnywhere" or "SqlAnywhere" or "Sybase" => SqlAnywhere,
            "mysql" or "MySQL" or "MySql" => MySql,
            "mariadb" or "MariaDB" or "MariaDb" => MariaDb,
            "sqlserver" or "SqlServer" or "SQLServer" or "mssql" => SqlServer,
            "postgres" or "postgresql" or "PostgreSQL" or "PostgreSql" => PostgreSql,
            "oracle" or "Oracle" or "oracledb" or "OracleDb" => Oracle,
            "db2" or "Db2" or "ibm" or "IBM" or "ibmdb2" or "IbmDb2" or "ibm db2" => Db2,
            "sqlite" or "Sqlite" or "SQLite" => Sqlite,
            var other => other
        };
    }

    private static IBMDBServerType ParseIbmServer(string? value)
    {
        // Null defaults to LUW. For example, " iSeries " upper-cases to ISERIES and selects AS400,
        // while any other text selects LUW.
        var normalized = (value ?? "LUW").Trim().ToUpperInvariant();
        if (normalized is "I" or "ISERIES" or "AS400" or "IBMI")
            return IBMDBServerType.AS400;
        return IBMDBServerType.LUW;
    }

    private static string Mask(string connection)
    {
        // Each Password= or Pwd= value, up to the next semicolon, becomes ***, and the key keeps
        // its original spelling. For example, "Uid=a;Pwd=secret;" becomes "Uid=a;Pwd=***;".
        return Regex.Replace(connection, "(Password|Pwd|PWD)=([^;]+)", "$1=***", RegexOptions.IgnoreCase);
    }
}
