using Microsoft.Win32;

namespace LanreRen.Core.Desktop;

/// <summary>
/// The product's entry in Windows "Add or remove programs"
/// (HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\, a key named after the product). Windows only.
/// </summary>
public static class UninstallRegistry
{
    public const string KeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + WindowsInstallRules.ProductName;

    /// <summary>Writes or refreshes the entry; registry errors (such as missing rights) are passed on.</summary>
    public static void Register(string installDirectory, string uninstallerPath, string version)
    {
        if (!OperatingSystem.IsWindows())
            return;

        using var key = Registry.LocalMachine.CreateSubKey(KeyPath, writable: true);
        key.SetValue("DisplayName", WindowsInstallRules.ProductName);
        key.SetValue("DisplayVersion", version);
        key.SetValue("Publisher", WindowsInstallRules.ProductName);
        key.SetValue("InstallLocation", installDirectory);
        // The uninstaller is a copy of the setup program, which opens its removal form on /UNINSTALL.
        key.SetValue("UninstallString", $"\"{uninstallerPath}\" /UNINSTALL");
        key.SetValue("DisplayIcon", Path.Combine(installDirectory, WindowsInstallRules.DesktopExe));
        key.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd"));
        key.SetValue("NoModify", 1, RegistryValueKind.DWord);
        key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
    }

    /// <summary>Removes the entry; a missing entry is not an error.</summary>
    public static void Unregister()
    {
        if (!OperatingSystem.IsWindows())
            return;

        Registry.LocalMachine.DeleteSubKeyTree(KeyPath, throwOnMissingSubKey: false);
    }

    /// <summary>The registered install folder, or null when there is none (or off Windows).</summary>
    public static string? ReadInstallLocation()
    {
        if (!OperatingSystem.IsWindows())
            return null;

        try
        {
            using var key = Registry.LocalMachine.OpenSubKey(KeyPath, writable: false);
            return key?.GetValue("InstallLocation") is string location && !string.IsNullOrWhiteSpace(location)
                ? location
                : null;
        }
        catch
        {
            return null;
        }
    }
}
