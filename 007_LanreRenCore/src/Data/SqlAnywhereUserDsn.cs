using Microsoft.Win32;

namespace LanreRen.Core.Data;

/// <summary>
/// Keeps a per-user ODBC data source (HKCU\Software\ODBC\ODBC.INI), named after the engine, that
/// points at the deployment's engine and file, for tools that connect by DSN. The program itself
/// connects with explicit file/TCP parameters, so the DSN is a convenience: writing it is best
/// effort and never throws. Windows only.
/// </summary>
public static class SqlAnywhereUserDsn
{
    private const string DataSourcesKey = @"Software\ODBC\ODBC.INI";

    public static string DsnName(SqlAnywhereDeployment deployment) => deployment.EngineName;

    /// <summary>Creates or repairs the DSN; only values that differ are rewritten.</summary>
    public static bool EnsureUserDsn(SqlAnywhereDeployment deployment)
    {
        if (!OperatingSystem.IsWindows() || string.IsNullOrWhiteSpace(deployment.EngineName))
            return false;
        try
        {
            var name = DsnName(deployment);
            var values = new Dictionary<string, string>
            {
                ["ServerName"] = deployment.EngineName,
                ["DatabaseName"] = SqlAnywhereRules.DatabaseNameOf(deployment),
                ["UserID"] = SqlAnywhereRules.DefaultUser,
                ["CharSet"] = deployment.Utf8 ? "UTF-8" : string.Empty,
            };
            if (deployment.Mode != SqlAnywhereDeploymentMode.Personal)
                values["Host"] = $"{deployment.ServerHost}:{deployment.Port}";
            if (deployment.Mode != SqlAnywhereDeploymentMode.NetworkClient && !string.IsNullOrWhiteSpace(deployment.DatabaseFile))
                values["DatabaseFile"] = Path.GetFullPath(deployment.DatabaseFile);
            if (SqlAnywhereRules.FindBinDirectory() is { } bin && File.Exists(Path.Combine(bin, "dbodbc17.dll")))
                values["Driver"] = Path.Combine(bin, "dbodbc17.dll");

            using (var key = Registry.CurrentUser.CreateSubKey($@"{DataSourcesKey}\{name}", writable: true))
            {
                foreach (var (valueName, value) in values)
                {
                    if (!string.Equals(key.GetValue(valueName) as string, value, StringComparison.Ordinal))
                        key.SetValue(valueName, value);
                }
            }

            using var list = Registry.CurrentUser.CreateSubKey($@"{DataSourcesKey}\ODBC Data Sources", writable: true);
            if (!string.Equals(list.GetValue(name) as string, SqlAnywhereRules.OdbcDriverName, StringComparison.Ordinal))
                list.SetValue(name, SqlAnywhereRules.OdbcDriverName);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
