/*
 * Keeps a per-user Windows Run registry value that starts the tray executable at logon with
 * --minimized --autostart-api, so the tray starts before the API binary does. Off Windows every
 * method does nothing, and IsRegistered returns false. Reads and deletes swallow registry errors,
 * but Register lets them propagate.
 */
using Microsoft.Win32;

namespace LanreRen.Core.Desktop;

/// <summary>Windows logon: start tray (not API binary). Tray starts API after login.</summary>
public static class ApiTrayAutostart
{
    private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    public const string RunValueName = "TELRINIA_api_tray";

    /// <summary>
    /// True only when the Run value exists and holds a string. A missing key, a non-string value or
    /// any registry error gives false.
    /// </summary>
    public static bool IsRegistered()
    {
        if (!OperatingSystem.IsWindows())
        {
            return false;
        }

        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, writable: false);
            return key?.GetValue(RunValueName) is string;
        }
        catch
        {
            return false;
        }
    }

    public static void Register(string trayExePath)
    {
        if (!OperatingSystem.IsWindows())
        {
            return;
        }

        // The path is wrapped in quotes so that a path with spaces stays one argument. A second
        // call overwrites the earlier value.
        var value = $"\"{trayExePath}\" --minimized --autostart-api";
        using var key = Registry.CurrentUser.CreateSubKey(RunKeyPath, writable: true);
        key!.SetValue(RunValueName, value);
    }

    public static void Unregister()
    {
        if (!OperatingSystem.IsWindows())
        {
            return;
        }

        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, writable: true);
            key?.DeleteValue(RunValueName, throwOnMissingValue: false);
        }
        catch
        {
            // ignore
        }
    }
}
