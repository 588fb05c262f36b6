using System.Diagnostics;
using LanreRen.Core.Desktop;

namespace LanreRen.Core.Data;

/// <summary>
/// The gentle way to bring the database up: start the product's DbServer tray (which owns the
/// engine) rather than an engine process of our own, then wait for the database to answer.
/// </summary>
public static class SqlAnywhereTrayAutostart
{
    public const string TrayExe = $"{WindowsInstallRules.ProductName}-DbServer.exe";

    /// <summary>
    /// True when the database answers, at once or within 15 s of the tray being started (or found
    /// running). False off Windows, for a network client, or when no tray executable is found.
    /// </summary>
    public static bool TryEnsureRunning(SqlAnywhereDeployment deployment, Action<string>? status = null)
    {
        if (SqlAnywhereRules.CanConnect(deployment))
            return true;
        if (!OperatingSystem.IsWindows() || deployment.Mode == SqlAnywhereDeploymentMode.NetworkClient)
            return false;

        var exe = Candidates().FirstOrDefault(File.Exists);
        if (exe is null)
            return false;

        try
        {
            if (!IsRunning())
            {
                status?.Invoke($"تشغيل {WindowsInstallRules.ProductName}-DbServer…");
                Process.Start(new ProcessStartInfo(exe, "--minimized")
                {
                    WorkingDirectory = Path.GetDirectoryName(exe)!,
                    UseShellExecute = false,
                    CreateNoWindow = true
                })?.Dispose();
            }
        }
        catch (Exception)
        {
            return false;
        }

        var deadline = DateTime.UtcNow.AddSeconds(15);
        while (DateTime.UtcNow < deadline)
        {
            Thread.Sleep(500);
            if (SqlAnywhereRules.CanConnect(deployment))
                return true;
        }

        return false;
    }

    private static bool IsRunning()
    {
        var processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(TrayExe));
        try
        {
            return processes.Any(p => !p.HasExited);
        }
        finally
        {
            foreach (var process in processes)
                process.Dispose();
        }
    }

    private static IEnumerable<string> Candidates()
    {
        yield return Path.Combine(AppContext.BaseDirectory, TrayExe);
        yield return Path.Combine(WindowsInstallRules.DefaultServerInstallDirectory, TrayExe);
        yield return Path.Combine(WindowsInstallRules.DefaultInstallDirectory, TrayExe);
    }
}
