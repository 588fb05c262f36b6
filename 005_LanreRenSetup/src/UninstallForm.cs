/*
 * A Windows Forms window that removes an installation. The constructor parses the command line and
 * fixes the install folder once. RunUninstallAsync then runs Uninstall on a worker thread, either
 * when Remove is clicked or, in silent mode, when the window shows. Uninstall checks that the
 * folder holds an installation, stops the processes, deletes the shortcuts and the uninstall
 * registration, and deletes the folder's entries except the data folder (unless chosen) and the
 * running executable. It then has cmd delete those after exit. Worker-thread log lines reach the
 * text box through BeginInvoke.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using LanreRen.Core.Data;
using LanreRen.Core.Desktop;

namespace LanreRen.Setup;

/// <summary>
/// إزالة البرنامج: ما ثبّته InstallerEngine — مجلد التثبيت والاختصارات وتسجيل «إضافة أو إزالة البرامج».
/// </summary>
internal sealed class UninstallForm : Form
{
    private readonly SetupOptions _options;
    private readonly UninstallLaunchOptions _launch;
    private readonly string _dir;
    private readonly CheckBox _removeData = new();
    private readonly TextBox _log = new();
    private readonly Button _run = new();

    public UninstallForm(SetupOptions options)
    {
        _options = options;
        // Skip(1) drops the first element, which GetCommandLineArgs returns as the program itself.
        _launch = UninstallLaunchOptions.Parse(Environment.GetCommandLineArgs().Skip(1).ToArray());
        // Resolved once: the title and every deletion use this path.
        _dir = ResolveInstallDirectory(_launch);
        Text = $"إزالة {WindowsInstallRules.ProductName}";
        Font = new Font("Segoe UI", 10f);
        RightToLeft = RightToLeft.Yes;
        RightToLeftLayout = true;
        SetupFormChrome.Apply(this, new Size(600, 420), new Size(480, 360));

        var title = new Label
        {
            Text = $"إزالة {WindowsInstallRules.ProductName} من: " + _dir,
            Dock = DockStyle.Top,
            Height = 44,
            Font = new Font("Segoe UI", 12f, FontStyle.Bold),
            ForeColor = Color.FromArgb(22, 58, 114),
            TextAlign = ContentAlignment.MiddleRight,
            Padding = new Padding(16, 8, 16, 0),
        };

        // Data (lanreren.db, attachments, LOGIN.txt) is kept unless asked for, as the installer
        // never deletes a database either; a silent removal keeps it.
        _removeData.Text = "حذف البيانات أيضاً (قاعدة البيانات والمرفقات في مجلد data)";
        _removeData.Dock = DockStyle.Top;
        _removeData.Height = 36;
        _removeData.Padding = new Padding(16, 0, 16, 0);

        _log.Multiline = true;
        _log.ReadOnly = true;
        _log.Dock = DockStyle.Fill;
        _log.Font = new Font("Consolas", 9f);
        _log.ScrollBars = ScrollBars.Vertical;

        _run.Text = "إزالة";
        _run.Dock = DockStyle.Bottom;
        _run.Height = 44;
        _run.BackColor = Color.FromArgb(160, 40, 40);
        _run.ForeColor = Color.White;
        _run.FlatStyle = FlatStyle.Flat;
        _run.Click += (_, _) => _ = RunUninstallAsync();

        Controls.Add(_log);
        Controls.Add(_removeData);
        Controls.Add(_run);
        Controls.Add(title);

        if (_launch.Silent)
        {
            Shown += (_, _) => _ = RunUninstallAsync();
        }
    }

    /// <summary>
    /// A DIR= other than the default wins; otherwise the registered install location, and after
    /// that the default folder.
    /// </summary>
    private static string ResolveInstallDirectory(UninstallLaunchOptions launch)
    {
        // A DIR= equal to the default folder, ignoring case, counts as not given, so the
        // registered location is consulted. DIR=D:\Apps\X, for example, is used directly.
        if (!launch.InstallDirectory.Equals(WindowsInstallRules.DefaultInstallDirectory, StringComparison.OrdinalIgnoreCase))
        {
            return Path.GetFullPath(launch.InstallDirectory);
        }

        var registered = UninstallRegistry.ReadInstallLocation();
        // An empty or missing registry value falls back to the default folder.
        return Path.GetFullPath(string.IsNullOrWhiteSpace(registered) ? launch.InstallDirectory : registered);
    }

    private async Task RunUninstallAsync()
    {
        _run.Enabled = false;
        _removeData.Enabled = false;
        // The checkbox is read here on the UI thread, because the worker thread must not touch
        // controls.
        var removeData = _removeData.Checked;
        try
        {
            // An exception from Uninstall on the thread pool is rethrown by the await and reaches
            // the catch below on the UI thread.
            await Task.Run(() => Uninstall(removeData));
            if (!_launch.Silent)
            {
                MessageBox.Show(this, $"تمت إزالة {WindowsInstallRules.ProductName}.", WindowsInstallRules.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            Close();
        }
        catch (Exception ex)
        {
            _log.AppendText(Environment.NewLine + "فشلت الإزالة: " + ex.Message + Environment.NewLine);
            if (!_launch.Silent)
            {
                MessageBox.Show(this, ex.Message, "فشلت الإزالة", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            _run.Enabled = true;
            _removeData.Enabled = true;
        }
    }

    private void Uninstall(bool removeData)
    {
        // Only a folder the installer filled is removed, so a wrong DIR= cannot empty another folder.
        if (!File.Exists(Path.Combine(_dir, WindowsInstallRules.DesktopExe))
            && !File.Exists(Path.Combine(_dir, $"{WindowsInstallRules.ProductName}-Uninstall.exe")))
        {
            // Nothing has been stopped or deleted yet when this throws.
            throw new InvalidOperationException($"المجلد لا يحتوي تثبيت {WindowsInstallRules.ProductName}: " + _dir);
        }

        // Processes are stopped first so that their files are not locked during deletion.
        StopProcesses();

        // Both shortcuts live in the all-users folders: the Start Menu program group and the
        // common desktop.
        var startMenu = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "Programs", WindowsInstallRules.ProductName);
        if (Directory.Exists(startMenu))
            Directory.Delete(startMenu, recursive: true);
        var desktopLink = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), WindowsInstallRules.ProductName + ".lnk");
        if (File.Exists(desktopLink))
            File.Delete(desktopLink);
        Log("تم حذف الاختصارات.");

        UninstallRegistry.Unregister();
        Log("تم حذف التسجيل من «إضافة أو إزالة البرامج».");

        // The running uninstaller cannot delete itself; it is left for the command started below.
        var self = Environment.ProcessPath;
        // Only top-level entries are enumerated; directories among them are deleted recursively.
        foreach (var entry in Directory.EnumerateFileSystemEntries(_dir))
        {
            var name = Path.GetFileName(entry);
            // The data folder is matched by name, ignoring case. The running executable is matched
            // by full path, which works because _dir was made absolute.
            if ((!removeData && name.Equals("data", StringComparison.OrdinalIgnoreCase))
                || entry.Equals(self, StringComparison.OrdinalIgnoreCase))
                continue;

            try
            {
                if (Directory.Exists(entry))
                    Directory.Delete(entry, recursive: true);
                else
                    File.Delete(entry);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // A locked or denied entry is logged and skipped, so the rest of the removal goes
                // on.
                Log("تعذر حذف " + name + ": " + ex.Message);
            }
        }

        Log(removeData ? "تم حذف ملفات البرنامج والبيانات." : "تم حذف ملفات البرنامج — بقي مجلد data.");

        // After this process exits, cmd removes the uninstaller and then the folder if it is empty.
        if (self is not null && Path.GetDirectoryName(self)!.Equals(_dir, StringComparison.OrdinalIgnoreCase))
        {
            // The 3-second timeout gives this process time to exit. rmdir without /s removes only
            // an empty folder, so a kept data folder leaves the folder in place.
            Process.Start(new ProcessStartInfo("cmd.exe",
                $"/c timeout /t 3 /nobreak > nul & del /f /q \"{self}\" & rmdir \"{_dir}\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
            });
        }
        else if (!Directory.EnumerateFileSystemEntries(_dir).Any())
        {
            // The uninstaller runs from elsewhere, so the folder is removed here, but only if
            // nothing is left in it.
            Directory.Delete(_dir);
        }
    }

    /// <summary>Stops the engine and the programs running from the install folder, as the installer does before copying.</summary>
    private void StopProcesses()
    {
        // If the install carries its own engine binaries, they are registered so that
        // TryStopEngine can use them.
        var bundled = Path.Combine(_dir, "runtime", "sqlanywhere");
        if (SqlAnywhereRules.IsBinDirectory(bundled))
            SqlAnywhereRules.ExtraBinDirectory = bundled;
        SqlAnywhereRules.TryStopEngine(_options.EngineName);

        foreach (var name in new[] { WindowsInstallRules.ProductName, "LanreRen.Host", $"{WindowsInstallRules.ProductName}-ApiTray", "dbeng17", "dbsrv17" })
        {
            foreach (var process in Process.GetProcessesByName(name))
            {
                try
                {
                    var path = process.MainModule?.FileName;
                    // A process whose path is unknown is stopped. The two engine names are stopped
                    // wherever they run; other names only when they run from the install folder. A
                    // MainModule read that throws lands in the catch.
                    if (path is null || path.StartsWith(_dir, StringComparison.OrdinalIgnoreCase) || name is "dbeng17" or "dbsrv17")
                    {
                        process.Kill(entireProcessTree: true);
                        // The wait is capped at 8 seconds per process.
                        process.WaitForExit(8000);
                        Log("إيقاف العملية: " + name);
                    }
                }
                catch
                {
                    // متجاهل
                }
                finally
                {
                    // Each Process object from GetProcessesByName is disposed, whether or not it
                    // was stopped.
                    process.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Always posted with BeginInvoke, because Uninstall and StopProcesses call this from the
    /// worker thread. The lines are queued in order.
    /// </summary>
    private void Log(string line) => BeginInvoke(new Action(() => _log.AppendText(line + Environment.NewLine)));
}
