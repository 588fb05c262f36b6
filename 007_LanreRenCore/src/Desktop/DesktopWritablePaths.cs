/*
 * Chooses one writable data root for the desktop install and derives the logs folder, the startup
 * log and the host's environment from it. Every helper calls WritableInstallDataRoot afresh, which
 * runs the write probe again on each call. The probe writes and deletes a uniquely named file
 * under the install's data folder. If the probe fails, every path falls back to a data folder
 * under SqlAnywhereRules.DefaultDataDirectory.
 */
using LanreRen.Core.Data;
using System.Diagnostics;

namespace LanreRen.Core.Desktop;

/// <summary>
/// مجلد البيانات: ‎data‎ تحت مجلد التثبيت إن أمكنت الكتابة فيه،
/// وإلا ‎data‎ تحت <c>SqlAnywhereRules.DefaultDataDirectory</c>.
/// السجلات تبقى تحت مجلد <c>data</c> المُختار.
/// </summary>
public static class DesktopWritablePaths
{
    public static string WritableInstallDataRoot(string installContentRoot)
    {
        if (CanWriteUnderInstallData(installContentRoot))
            return Path.Combine(installContentRoot, "data");
        return Path.Combine(SqlAnywhereRules.DefaultDataDirectory, "data");
    }

    public static string LogsDirectory(string installContentRoot) =>
        Path.Combine(WritableInstallDataRoot(installContentRoot), "logs");

    public static string HostStartupLogFile(string installContentRoot) =>
        Path.Combine(LogsDirectory(installContentRoot), "host-startup.log");

    /// <summary>
    /// Creates the database, attachments and logs folders under the chosen root; CreateDirectory
    /// also builds missing parents and leaves existing folders alone.
    /// </summary>
    public static void EnsureWritableDataLayout(string installContentRoot)
    {
        var dataRoot = WritableInstallDataRoot(installContentRoot);
        Directory.CreateDirectory(Path.Combine(dataRoot, "database"));
        Directory.CreateDirectory(Path.Combine(dataRoot, "attachments"));
        Directory.CreateDirectory(Path.Combine(dataRoot, "logs"));
    }

    public static void ApplyDataRootToProcessEnvironment(ProcessStartInfo start, string installContentRoot)
    {
        var dataRoot = WritableInstallDataRoot(installContentRoot);
        // The double underscore is the .NET configuration convention for a nested key, so the
        // child process reads this as Data:Root.
        start.Environment["Data__Root"] = dataRoot;
    }

    /// <summary>
    /// Returns false for a blank or missing root. Any exception from creating the folder, writing
    /// the probe or deleting it also counts as not writable. The probe creates install/data even
    /// when the later write fails.
    /// </summary>
    public static bool CanWriteUnderInstallData(string installContentRoot)
    {
        if (string.IsNullOrWhiteSpace(installContentRoot) || !Directory.Exists(installContentRoot))
            return false;

        try
        {
            var probeDir = Path.Combine(installContentRoot, "data");
            Directory.CreateDirectory(probeDir);
            // A GUID in N format (32 hex digits) keeps concurrent probes from colliding on the
            // same file name.
            var probeFile = Path.Combine(probeDir, ".write-probe-" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(probeFile, "ok");
            File.Delete(probeFile);
            return true;
        }
        catch
        {
            return false;
        }
    }
}
