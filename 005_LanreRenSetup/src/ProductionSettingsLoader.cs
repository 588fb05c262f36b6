using LanreRen.Core.Data;
using LanreRen.Infrastructure.Persistence;
using Microsoft.Extensions.Configuration;

namespace LanreRen.Setup;

/// <summary>
/// Reads the appsettings.Production.json an installation runs on, so an update works on the
/// database the installed host uses rather than on the setup defaults.
/// </summary>
internal static class ProductionSettingsLoader
{
    public static string SettingsPath(string installDirectory) =>
        Path.Combine(installDirectory, "appsettings.Production.json");

    /// <summary>
    /// Copies the Database section's values into the options; a key that is absent keeps the
    /// option as it was. A missing or unreadable file is logged and leaves the options unchanged.
    /// </summary>
    public static bool TryApply(string installDirectory, SetupOptions options, Action<string> log)
    {
        var database = Load(installDirectory, log)?.GetSection("Database");
        if (database is null)
            return false;

        options.DbProvider = DatabaseProvider.Normalize(database["Provider"]) ?? options.DbProvider;
        options.SqlAnywhereMode = database["SqlAnywhereMode"] ?? options.SqlAnywhereMode;
        options.DatabaseFile = database["SqlAnywhereFile"] ?? options.DatabaseFile;
        options.EngineName = database["SqlAnywhereEngine"] ?? options.EngineName;
        options.DbServer = database["SqlAnywhereServerHost"] ?? options.DbServer;
        // The setup writes the port as a string ("2638"); configuration reads a number the same way.
        if (int.TryParse(database["SqlAnywherePort"], out var port))
            options.SqlAnywherePort = port;
        options.DbaUser = database["SqlAnywhereUser"] ?? options.DbaUser;
        options.DbaPassword = database["SqlAnywherePassword"] ?? options.DbaPassword;
        log("إعدادات القاعدة من " + SettingsPath(installDirectory) + ": " + options.DbProvider);
        return true;
    }

    /// <summary>
    /// SQL Anywhere is reached from the Database:SqlAnywhere* values (the desktop moves the file
    /// without touching ConnectionStrings); other engines use the installed connection string, and
    /// the options' own connection when the file has none.
    /// </summary>
    public static string ResolveConnection(SetupOptions options, string installDirectory)
    {
        if (string.Equals(options.DbProvider, DatabaseProvider.SqlAnywhere, StringComparison.OrdinalIgnoreCase))
        {
            var deployment = new SqlAnywhereDeployment
            {
                Mode = SqlAnywhereDeployment.ParseMode(options.SqlAnywhereMode),
                EngineName = string.IsNullOrWhiteSpace(options.EngineName) ? "lanreren" : options.EngineName,
                DatabaseFile = SetupConnectionBuilder.ResolveDatabaseFile(installDirectory, options),
                ServerHost = "127.0.0.1",
                Port = options.SqlAnywherePort > 0 ? options.SqlAnywherePort : 2638,
            };
            return SqlAnywhereRules.OdbcConnection(deployment, options.DbaUser, options.DbaPassword, autoStart: true);
        }

        var connections = Load(installDirectory, _ => { })?.GetSection("ConnectionStrings");
        var installed = connections?[options.DbProvider] ?? connections?["Default"];
        return string.IsNullOrWhiteSpace(installed)
            ? SetupConnectionBuilder.Build(options, installDirectory)
            : installed;
    }

    private static IConfigurationRoot? Load(string installDirectory, Action<string> log)
    {
        var path = SettingsPath(installDirectory);
        if (!File.Exists(path))
        {
            log("لا يوجد appsettings.Production.json — تُستخدم الإعدادات الافتراضية.");
            return null;
        }

        try
        {
            return new ConfigurationBuilder().AddJsonFile(path, optional: false, reloadOnChange: false).Build();
        }
        catch (Exception ex)
        {
            log("تعذر قراءة appsettings.Production.json: " + ex.Message);
            return null;
        }
    }
}
