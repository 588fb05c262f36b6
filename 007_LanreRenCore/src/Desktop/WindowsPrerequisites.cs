using Microsoft.Win32;

namespace LanreRen.Core.Desktop;

/// <summary>Detection of Windows platform prerequisites (WebView2 runtime, presence checks).</summary>
public static class WindowsPrerequisites
{
    /// <summary>Checks the registry for an Evergreen WebView2 runtime (machine- or user-wide).</summary>
    public static bool TryDetectWebView2()
    {
        // Off Windows this returns false without touching the registry.
        if (!OperatingSystem.IsWindows())
        {
            return false;
        }

        // Any registry failure, such as denied access, is reported as not detected rather than
        // thrown.
        try
        {
            foreach (var path in WindowsInstallRules.WebView2RegistryPaths)
            {
                // The first key found wins. The machine hive is checked before the user hive for
                // each path.
                using var machine = Registry.LocalMachine.OpenSubKey(path);
                if (machine != null)
                {
                    return true;
                }

                using var user = Registry.CurrentUser.OpenSubKey(path);
                if (user != null)
                {
                    return true;
                }
            }
        }
        catch
        {
            return false;
        }

        return false;
    }

    /// <summary>
    /// Creates the data folders (database, attachments, logs) under the writable data root of this
    /// installation.
    /// </summary>
    public static void EnsureDataLayout(string contentRoot) =>
        DesktopWritablePaths.EnsureWritableDataLayout(contentRoot);

    public static string MissingWebView2Message()
    {
        // This link must stay equal to WindowsInstallRules.WebView2DownloadUrl.
        return "وقت تشغيل WebView2 غير موجود. ثبّت Evergreen Runtime ثم أعد المحاولة: https://go.microsoft.com/fwlink/p/?LinkId=2124703";
    }

    public static string MissingSqlAnywhereMessage()
    {
        return "لم يُعثر على SQL Anywhere 17. ضع Bin64 في runtime\\sqlanywhere داخل الحزمة أو ثبّت SQL Anywhere 17 على هذا الجهاز.";
    }
}
