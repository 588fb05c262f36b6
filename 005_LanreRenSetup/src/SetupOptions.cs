/*
 * Holds every installer setting with built-in defaults, which Parse overwrites from command-line
 * arguments in order before normalizing the database provider. Bare switches set the silent,
 * uninstall and no-launch flags, while key=value pairs go through ApplyArg, which ignores keys it
 * does not know. ApplyRoleDefaults, which Parse does not call, fills the SQL Anywhere mode from
 * the role only when no mode is set. ToProvisionRequest then copies the tenant, company and admin
 * fields into a provisioning request.
 */
using LanreRen.Core.Desktop;

namespace LanreRen.Setup;

internal sealed class SetupOptions
{
    public string InstallDirectory { get; set; } = Core.Desktop.WindowsInstallRules.DefaultInstallDirectory;
    public string DbProvider { get; set; } = "SqlAnywhere";
    public string DbServer { get; set; } = "localhost";
    public int DbPort { get; set; } = 3306;
    public string DbName { get; set; } = "TELRINIA";
    public string DbUser { get; set; } = "dba";
    public string DbPassword { get; set; } = "sql123";
    public bool CreateNewDatabase { get; set; } = true;

    public string EngineName { get; set; } = "lanreren";
    /// <summary>
    /// This is computed once from the default install directory, so DIR= does not move it. With
    /// DIR=D:\App, the file stays under the default directory's data\database folder unless DBFILE=
    /// is also given.
    /// </summary>
    public string DatabaseFile { get; set; } = System.IO.Path.Combine(
        Core.Desktop.WindowsInstallRules.DefaultInstallDirectory, "data", "database", "lanreren.db");
    public string DbaUser { get; set; } = "dba";
    public string DbaPassword { get; set; } = "sql123";
    public bool UseSsl { get; set; }
    public bool Silent { get; set; }
    public bool Uninstall { get; set; }
    public bool LaunchWhenDone { get; set; } = true;

    /// <summary>The role the program's own name says (…-Server-Update.exe gives Server).</summary>
    public LanInstallRole Role { get; set; } = LanInstallRoleRules.DetectFromExecutableName(
        System.IO.Path.GetFileNameWithoutExtension(Environment.ProcessPath));
    /// <summary>Personal, NetworkServer or NetworkClient; blank until the role or the installed settings give one.</summary>
    public string SqlAnywhereMode { get; set; } = string.Empty;
    /// <summary>
    /// No command-line key sets this, so it keeps this value unless other code assigns it.
    /// </summary>
    public int SqlAnywherePort { get; set; } = 2638;

    /// <summary>
    /// Only CompanyName, IndustryCode and the admin email and password among these fields have
    /// switches; the codes, country and currency keep their defaults.
    /// </summary>
    public string TenantCode { get; set; } = "MAIN";
    /// <summary>
    /// When this is blank, ToProvisionRequest sends CompanyName as the tenant name.
    /// </summary>
    public string TenantName { get; set; } = string.Empty;
    public string CompanyCode { get; set; } = "CO-01";
    public string CompanyName { get; set; } = string.Empty;
    public string IndustryCode { get; set; } = "services";
    public string CountryCode { get; set; } = "EG";
    public string CurrencyCode { get; set; } = "EGP";
    /// <summary>
    /// SAMPLEDATA= and ACTIVITYCOA= go through IsTruthy, so any unrecognised value turns the flag
    /// off. For example, ACTIVITYCOA=on sets LoadActivityCoa to false.
    /// </summary>
    public bool LoadSampleData { get; set; }
    public bool LoadActivityCoa { get; set; } = true;

    public string AdminEmail { get; set; } = "admin@company.local";
    public string AdminPassword { get; set; } = "ChangeMe!123";
    public string AdminDisplayName { get; set; } = "مدير النظام";

    /// <summary>
    /// A whitespace-only TenantName counts as blank. So COMPANY=X with no tenant name sends X as
    /// both the tenant name and the company name.
    /// </summary>
    public Infrastructure.Seed.CompanyProvisionRequest ToProvisionRequest() =>
        new()
        {
            TenantCode = TenantCode,
            TenantName = string.IsNullOrWhiteSpace(TenantName) ? CompanyName : TenantName,
            CompanyCode = CompanyCode,
            CompanyName = CompanyName,
            IndustryCode = IndustryCode,
            CountryCode = CountryCode,
            CurrencyCode = CurrencyCode,
            AdminEmail = AdminEmail,
            AdminPassword = AdminPassword,
            AdminDisplayName = AdminDisplayName
        };

    /// <summary>
    /// Fills what the role implies and was not given: a server runs the network server, a client
    /// reaches one, a single machine runs the personal engine.
    /// </summary>
    public static void ApplyRoleDefaults(SetupOptions options)
    {
        // A mode already given, for example from installed settings, is kept. Any role other than
        // Server or Client falls to Personal.
        if (string.IsNullOrWhiteSpace(options.SqlAnywhereMode))
            options.SqlAnywhereMode = options.Role switch
            {
                LanInstallRole.Server => "NetworkServer",
                LanInstallRole.Client => "NetworkClient",
                _ => "Personal",
            };
    }

    /// <summary>
    /// Arguments are applied left to right, so a repeated key keeps its last value. An argument
    /// that is neither a known switch nor contains '=' is skipped without error.
    /// </summary>
    public static SetupOptions Parse(string[] args)
    {
        var options = new SetupOptions();
        foreach (var raw in args)
        {
            var arg = raw.Trim();
            if (arg.Equals("/SILENT", StringComparison.OrdinalIgnoreCase) ||
                arg.Equals("/S", StringComparison.OrdinalIgnoreCase))
                options.Silent = true;
            else if (arg.Equals("/UNINSTALL", StringComparison.OrdinalIgnoreCase) ||
                     arg.Equals("/REMOVE", StringComparison.OrdinalIgnoreCase))
                options.Uninstall = true;
            else if (arg.Equals("/NOLAUNCH", StringComparison.OrdinalIgnoreCase))
                options.LaunchWhenDone = false;
            else
            {
                // A limit of two parts keeps any later '=' inside the value, so DBPASSWORD=a=b
                // stores "a=b".
                var parts = arg.Split('=', 2);
                if (parts.Length != 2)
                    continue;

                // Stripping leading slashes and dashes lets /DIR=, -DIR=, --DIR= and DIR= all
                // match. Space before the '=' is not trimmed, so "DIR =x" yields the key "DIR "
                // and matches nothing.
                var key = parts[0].TrimStart('/', '-');
                // Quotes are removed from both ends after trimming, so "C:\My App" in quotes
                // becomes C:\My App.
                var value = parts[1].Trim().Trim('"');
                ApplyArg(options, key, value);
            }
        }

        // This runs after every argument, so the default provider is normalized as well when no
        // PROVIDER= is passed.
        options.DbProvider = SetupConnectionBuilder.NormalizeProvider(options.DbProvider);
        return options;
    }

    private static void ApplyArg(SetupOptions options, string key, string value)
    {
        // Keys match case-insensitively, and keys not listed here are ignored. If DBPORT has a
        // non-numeric value, that branch's condition fails and no later key matches, so DbPort
        // keeps its previous value.
        if (key.Equals("DIR", StringComparison.OrdinalIgnoreCase))
            options.InstallDirectory = value;
        else if (key.Equals("PROVIDER", StringComparison.OrdinalIgnoreCase) ||
                 key.Equals("DBPROVIDER", StringComparison.OrdinalIgnoreCase))
            options.DbProvider = value;
        else if (key.Equals("DBSERVER", StringComparison.OrdinalIgnoreCase))
            options.DbServer = value;
        else if (key.Equals("DBPORT", StringComparison.OrdinalIgnoreCase) && int.TryParse(value, out var port))
            options.DbPort = port;
        else if (key.Equals("DBNAME", StringComparison.OrdinalIgnoreCase))
            options.DbName = value;
        else if (key.Equals("DBUSER", StringComparison.OrdinalIgnoreCase))
            options.DbUser = value;
        else if (key.Equals("DBPASSWORD", StringComparison.OrdinalIgnoreCase))
            options.DbPassword = value;
        else if (key.Equals("ENGINE", StringComparison.OrdinalIgnoreCase))
            options.EngineName = value;
        else if (key.Equals("DBFILE", StringComparison.OrdinalIgnoreCase))
            options.DatabaseFile = value;
        else if (key.Equals("DBA", StringComparison.OrdinalIgnoreCase))
            options.DbaUser = value;
        else if (key.Equals("DBAPASSWORD", StringComparison.OrdinalIgnoreCase))
            options.DbaPassword = value;
        else if (key.Equals("COMPANY", StringComparison.OrdinalIgnoreCase))
            options.CompanyName = value;
        else if (key.Equals("INDUSTRY", StringComparison.OrdinalIgnoreCase))
            options.IndustryCode = value;
        else if (key.Equals("ADMINEMAIL", StringComparison.OrdinalIgnoreCase))
            options.AdminEmail = value;
        else if (key.Equals("ADMINPASSWORD", StringComparison.OrdinalIgnoreCase))
            options.AdminPassword = value;
        else if (key.Equals("SAMPLEDATA", StringComparison.OrdinalIgnoreCase))
            options.LoadSampleData = IsTruthy(value);
        else if (key.Equals("ACTIVITYCOA", StringComparison.OrdinalIgnoreCase))
            options.LoadActivityCoa = IsTruthy(value);
    }

    /// <summary>
    /// Only an exact "1", "true" or "yes" in any letter case counts as true. Parse has already
    /// trimmed the surrounding spaces and quotes.
    /// </summary>
    private static bool IsTruthy(string value) =>
        value.Equals("1", StringComparison.OrdinalIgnoreCase) ||
        value.Equals("true", StringComparison.OrdinalIgnoreCase) ||
        value.Equals("yes", StringComparison.OrdinalIgnoreCase);
}
