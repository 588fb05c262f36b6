/*
 * Reads uninstaller arguments. /SILENT or /S turns on silent mode, and DIR=path, with an optional
 * / or - prefix and its quotes stripped, replaces the default install directory.
 */
using LanreRen.Core.Desktop;

namespace LanreRen.Setup;

internal readonly record struct UninstallLaunchOptions(
    bool Silent,
    string InstallDirectory)
{
    public static UninstallLaunchOptions Parse(string[] args)
    {
        var silent = false;
        var dir = WindowsInstallRules.DefaultInstallDirectory;

        foreach (var raw in args)
        {
            var arg = raw.Trim();
            if (arg.Equals("/SILENT", StringComparison.OrdinalIgnoreCase)
                || arg.Equals("/S", StringComparison.OrdinalIgnoreCase))
                silent = true;
        }

        foreach (var raw in args)
        {
            var arg = raw.Trim();
            // Names are compared without case, and a later DIR replaces an earlier one, so
            // -dir="Tools" yields Tools.
            var parts = arg.Split('=', 2);
            if (parts.Length == 2
                && parts[0].TrimStart('/', '-').Equals("DIR", StringComparison.OrdinalIgnoreCase))
                dir = parts[1].Trim().Trim('"');
        }

        return new UninstallLaunchOptions(silent, dir);
    }
}
