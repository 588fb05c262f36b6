/*
 * Pins the connection strings SetupConnectionBuilder.Build makes from SetupOptions and an install
 * directory. The embedded engine points at a database file under the install folder unless a file
 * is given. SQL Server and MySQL/MariaDB get exact strings assembled from the server, port,
 * database and login options.
 */
namespace LanreRen.Setup.Tests;

public class SetupConnectionBuilderTests
{
    private const string InstallDirectory = "/opt/erp";

    [Fact]
    public void The_embedded_engine_connects_to_this_installs_own_database_file()
    {
        // The blank EngineName is still expected to give ENG=lanreren. DbProvider is left at its
        // default, which this test expects to be the embedded engine.
        var options = new SetupOptions { EngineName = " ", DbaUser = "dba", DbaPassword = "sql123" };

        var connection = SetupConnectionBuilder.Build(options, InstallDirectory);

        // Expected file: install folder, then data/database/lanreren.db, in absolute form as
        // GetFullPath gives it.
        var ownFile = Path.GetFullPath(Path.Combine(InstallDirectory, "data", "database", "lanreren.db"));
        Assert.Contains("ENG=lanreren", connection);
        Assert.Contains("DBF=" + ownFile, connection);
        Assert.Contains("UID=dba", connection);
        Assert.Contains("PWD=sql123", connection);
        Assert.Contains("AStart=YES", connection);

        // An explicit DatabaseFile replaces the per-install file and is expected in its full path
        // form.
        options.DatabaseFile = "/srv/erp/shared.db";
        Assert.Contains("DBF=" + Path.GetFullPath("/srv/erp/shared.db"), SetupConnectionBuilder.Build(options, InstallDirectory));
    }

    [Fact]
    public void Sql_server_gets_the_server_login_and_database_of_the_options()
    {
        var options = new SetupOptions
        {
            DbProvider = "SqlServer", DbServer = "db.local\\ERP", DbName = "ERPDB", DbUser = "sa", DbPassword = "S3cret!",
        };

        // An exact match, so the key order and the fixed TrustServerCertificate, Encrypt and
        // MultipleActiveResultSets flags are all part of the contract.
        Assert.Equal(
            "Server=db.local\\ERP;Database=ERPDB;User Id=sa;Password=S3cret!;TrustServerCertificate=True;Encrypt=False;MultipleActiveResultSets=True",
            SetupConnectionBuilder.Build(options, InstallDirectory));
    }

    [Theory]
    [InlineData("MySql")]
    [InlineData("MariaDb")]
    public void MySql_and_MariaDb_get_the_mysql_connection_with_the_port(string provider)
    {
        var options = new SetupOptions
        {
            DbProvider = provider, DbServer = "10.0.0.5", DbPort = 3307, DbName = "erp", DbUser = "erp", DbPassword = "pw",
        };

        // Both provider names yield the same string, with the port as its own key and the utf8mb4
        // charset.
        Assert.Equal(
            "Server=10.0.0.5;Port=3307;Database=erp;User ID=erp;Password=pw;TreatTinyAsBoolean=true;CharSet=utf8mb4",
            SetupConnectionBuilder.Build(options, InstallDirectory));
    }
}
