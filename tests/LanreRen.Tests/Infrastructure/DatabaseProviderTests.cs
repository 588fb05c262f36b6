/*
 * Checks how DatabaseProvider picks an engine name. When the setting is blank, it infers the
 * engine from connection-string keywords. A configured alias beats that inference. An engine that
 * matches nothing known is rejected with InvalidOperationException, whether it was inferred or
 * configured.
 */
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Tests.Infrastructure;

public class DatabaseProviderTests
{
    /// <summary>
    /// The MariaDb and MySql rows differ only by port, 3307 against 3306, so these rows expect the
    /// port alone to tell the two apart.
    /// </summary>
    [Theory]
    [InlineData("Driver={SQL Anywhere 17};ENG=lanreren;DBN=erp;UID=dba;PWD=sql", DatabaseProvider.SqlAnywhere)]
    [InlineData("Data Source=/var/lib/lanreren/erp.db", DatabaseProvider.Sqlite)]
    [InlineData("User Id=erp;Password=x;Data Source=//db.local:1521/ORCL", DatabaseProvider.Oracle)]
    [InlineData("Server=db2.local:50000;Database=ERP;UID=erp;PWD=x", DatabaseProvider.Db2)]
    [InlineData("Host=db.local;Database=erp;Username=erp;Password=x", DatabaseProvider.PostgreSql)]
    [InlineData("Server=db.local;Initial Catalog=erp;User Id=erp;Password=x;TrustServerCertificate=True", DatabaseProvider.SqlServer)]
    [InlineData("Server=db.local;Port=3307;Database=erp;User=erp;Password=x", DatabaseProvider.MariaDb)]
    [InlineData("Server=db.local;Port=3306;Database=erp;User=erp;Password=x", DatabaseProvider.MySql)]
    public void Resolve_without_a_setting_infers_the_engine_from_the_connection_string(string connection, string expected)
    {
        // The configured value is whitespace only, so it must count as unset and leave the choice
        // to inference.
        Assert.Equal(expected, DatabaseProvider.Resolve(connection, configured: " "));
    }

    [Fact]
    public void A_configured_alias_wins_over_what_the_connection_string_suggests()
    {
        // Per the inference table, "Data Source=erp.db" alone would give Sqlite, yet the alias
        // "postgres" must yield PostgreSql.
        Assert.Equal(DatabaseProvider.PostgreSql, DatabaseProvider.Resolve("Data Source=erp.db", "postgres"));
    }

    [Fact]
    public void An_unknown_engine_is_rejected_whether_inferred_or_configured()
    {
        Assert.Throws<InvalidOperationException>(() => DatabaseProvider.Infer("Endpoint=https://erp.example;Key=abc"));
        var ex = Assert.Throws<InvalidOperationException>(() =>
            DatabaseProvider.Use(new DbContextOptionsBuilder(), "Data Source=erp.db", "informix"));
        // The rejection message must quote the unknown name in single quotes.
        Assert.Contains("'informix'", ex.Message);
    }
}
