/*
 * Upgrades an existing installation in place: it checks that the target folder holds a real
 * install, stops the processes that lock its files, and copies the payload over it. Settings files
 * and the data folder's database and attachments are never overwritten. Server and standalone
 * roles then start the SQL Anywhere engine if needed and upgrade the existing database schema.
 * Afterwards it writes data\UPDATE.txt, refreshes the Add/Remove Programs entry, and may launch
 * the app. Progress runs 0 → 5 → 5–65 during the copy → 70 at the database step → 100.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using LanreRen.Core.Data;
using LanreRen.Core.Desktop;
using LanreRen.Infrastructure.Seed;

namespace LanreRen.Setup;

/// <summary>
/// تحديث TELRINIA — نسخ ملفات جديدة وترقية الهيكل مع الحفاظ على lanreren.db والمرفقات والإعدادات.
/// </summary>
internal sealed class UpdateEngine
{
    /// <summary>
    /// Relative payload paths that are skipped so the installed copies survive. They are compared
    /// case-insensitively against Path.GetRelativePath output, so the data entries are built with
    /// Path.Combine to use the platform separator.
    /// </summary>
    private static readonly HashSet<string> ProtectedRelativePaths = new(StringComparer.OrdinalIgnoreCase)
    {
        "appsettings.Production.json",
        "clientsettings.json",
        "install-role.json",
        Path.Combine("data", "LOGIN.txt"),
        Path.Combine("data", "UPDATE.txt"),
    };

    /// <summary>
    /// Runs the whole update in a fixed order: resolve and validate the folder, stop processes,
    /// copy files, then handle the database for non-client roles. Any failure throws to the caller,
    /// and nothing already copied is rolled back.
    /// </summary>
    public async Task UpdateAsync(
        SetupOptions options,
        Action<string> log,
        IProgress<InstallProgress>? progress,
        CancellationToken cancellationToken)
    {
        SetupOptions.ApplyRoleDefaults(options);
        // A missing payload folder aborts before any process is stopped or file touched. The
        // exception text tells the user where the payload was expected.
        var payload = InstallerEngine.FindPayload()
                      ?? throw new InvalidOperationException(UpdateMissingPayloadMessage());
        var dest = ResolveInstallDirectory(options);
        if (!Directory.Exists(dest))
        {
            throw new InvalidOperationException($"مجلد التثبيت غير موجود: {dest}");
        }

        // Guards against pointing the update at the payload folder or an unrelated directory,
        // since the copy would otherwise overwrite whatever is there.
        if (!LooksLikeInstallation(dest, options.Role))
        {
            throw new InvalidOperationException(
                "المسار المحدد لا يبدو تثبيت TELRINIA صالحاً. استخدم مسار التثبيت الكامل وليس مجلد payload.");
        }

        var version = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "1.0.0";
        Report(progress, 0, "تحضير التحديث...");
        log("TELRINIA — تحديث الإصدار " + version);
        log("من: " + payload);
        log("إلى: " + dest);
        log("الدور: " + LanInstallRoleRules.DisplayName(options.Role));

        // Runs on the thread pool because process kills can wait up to 8 s each and a sleep
        // follows. The token only prevents the task from starting.
        await Task.Run(() => PrepareDestination(dest, log), cancellationToken);

        Report(progress, 5, "نسخ ملفات التطبيق...");
        await CopyPayloadAsync(payload, dest, log, progress, cancellationToken);

        // A network client has no local database, so it skips the schema upgrade, the Programs
        // registration and the tray launch. UPDATE.txt is written without a summary.
        if (options.Role == LanInstallRole.Client)
        {
            Report(progress, 85, "اكتمل نسخ عميل الشبكة.");
            log("عميل الشبكة — لا توجد قاعدة بيانات محلية للتحديث.");
            WriteUpdateNotes(dest, version, null, log);
            Report(progress, 100, "اكتمل التحديث");
            MaybeLaunch(options, dest, log);
            return;
        }

        Report(progress, 70, "فحص وتحديث قاعدة البيانات...");
        ProductionSettingsLoader.TryApply(dest, options, log);
        // Set after the settings are applied, so the upgrade works against the existing database
        // and never creates a new one. The caller's options object is changed too.
        options.CreateNewDatabase = false;

        DatabaseUpgradeSummary? summary = null;
        // The bundled binaries must be bound before the engine is started or the upgrade connects.
        // The summary is captured through the closure and read after the await.
        await Task.Run(async () =>
        {
            BindBundledSqlAnywhere(dest, log);
            if (string.Equals(options.DbProvider, "SqlAnywhere", StringComparison.OrdinalIgnoreCase))
            {
                await EnsureSqlAnywhereRunningAsync(options, dest, log, cancellationToken);
            }

            summary = await InstallBootstrapper.UpgradeExistingDatabaseAsync(
                ProductionSettingsLoader.ResolveConnection(options, dest),
                options.DbProvider,
                log,
                cancellationToken);
        }, cancellationToken);

        // Runs only after a successful upgrade. An upgrade exception propagates and skips the
        // notes, the registration and every launch.
        WriteUpdateNotes(dest, version, summary, log);
        RegisterProgramsEntry(dest, version, log);

        if (options.Role == LanInstallRole.Server)
        {
            TryLaunchApiTray(dest, log);
        }

        Report(progress, 100, "اكتمل التحديث");
        log("اكتمل تحديث TELRINIA — البيانات والمستخدمون لم يُحذفوا.");
        MaybeLaunch(options, dest, log);
    }

    /// <summary>
    /// Prefers an explicit folder only if it exists and is not the default path. Otherwise it uses
    /// the registered install location, then the role default. Example: InstallDirectory equal to
    /// the default while the registry points to an existing D:\Apps\X gives D:\Apps\X.
    /// </summary>
    private static string ResolveInstallDirectory(SetupOptions options)
    {
        if (!string.IsNullOrWhiteSpace(options.InstallDirectory)
            && !options.InstallDirectory.Equals(WindowsInstallRules.DefaultInstallDirectory, StringComparison.OrdinalIgnoreCase)
            && Directory.Exists(options.InstallDirectory))
        {
            return Path.GetFullPath(options.InstallDirectory);
        }

        var registered = UninstallRegistry.ReadInstallLocation();
        if (!string.IsNullOrWhiteSpace(registered) && Directory.Exists(registered))
        {
            return Path.GetFullPath(registered);
        }

        return Path.GetFullPath(WindowsInstallRules.DefaultInstallDirectoryFor(options.Role));
    }

    /// <summary>
    /// Picks the marker file by role: Server needs the host exe, Client needs its launcher or
    /// clientsettings.json, and any other role accepts the main exe or the host exe.
    /// </summary>
    private static bool LooksLikeInstallation(string dest, LanInstallRole role)
    {
        return role switch
        {
            LanInstallRole.Server => File.Exists(Path.Combine(dest, "LanreRen.Host.exe")),
            LanInstallRole.Client => File.Exists(Path.Combine(dest, "TELRINIA-Client.exe"))
                                     || File.Exists(Path.Combine(dest, "clientsettings.json")),
            _ => File.Exists(Path.Combine(dest, "TELRINIA.exe"))
                 || File.Exists(Path.Combine(dest, "LanreRen.Host.exe")),
        };
    }

    private static void PrepareDestination(string dest, Action<string> log)
    {
        // The "lanreren" engine is stopped by name before process killing, so the database file is
        // released even when the engine runs from outside the install folder.
        SqlAnywhereRules.TryStopEngine("lanreren");
        StopInstallProcesses(dest, log);
        // Short pause after the kills before copying begins, so handles held by just-ended
        // processes have time to close.
        Thread.Sleep(500);
    }

    private static void StopInstallProcesses(string installDirectory, Action<string> log)
    {
        // Application and database-engine process names. dbeng17/dbsrv17 are killed wherever they
        // run, while the others only when they run from the install folder.
        string[] names =
        {
            "TELRINIA", "LanreRen.Host", "TELRINIA-ApiTray", "dbeng17", "dbsrv17",
        };

        foreach (var name in names)
        {
            foreach (var process in Process.GetProcessesByName(name))
            {
                try
                {
                    var path = SafeMainModule(process);
                    // A null path means the main module could not be read, and such processes are
                    // killed too rather than risk leaving a locked file.
                    var match = path is null
                                || path.StartsWith(installDirectory, StringComparison.OrdinalIgnoreCase)
                                || name is "dbeng17" or "dbsrv17";
                    if (!match)
                    {
                        continue;
                    }

                    // Kills the whole tree and waits up to 8 s. Any failure, such as the process
                    // having already exited, is swallowed so one process cannot stop the update.
                    process.Kill(entireProcessTree: true);
                    process.WaitForExit(8000);
                    log("إيقاف العملية قبل التحديث: " + name);
                }
                catch
                {
                    // متجاهل
                }
                finally
                {
                    process.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Reading MainModule can throw for processes the caller cannot inspect. Null is returned
    /// instead, and the caller treats it as a match.
    /// </summary>
    private static string? SafeMainModule(Process process)
    {
        try
        {
            return process.MainModule?.FileName;
        }
        catch
        {
            return null;
        }
    }

    private static async Task CopyPayloadAsync(
        string source,
        string dest,
        Action<string> log,
        IProgress<InstallProgress>? progress,
        CancellationToken cancellationToken)
    {
        // Builds the copy list up front. It excludes setup/update executables (any name containing
        // Setup.exe or Update.exe), the protected files, and everything under data\database or
        // data\attachments.
        var files = Directory.GetFiles(source, "*", SearchOption.AllDirectories)
            .Where(f =>
            {
                var name = Path.GetFileName(f);
                if (name.Equals("TELRINIA-Setup.exe", StringComparison.OrdinalIgnoreCase)
                    || name.Contains("Setup.exe", StringComparison.OrdinalIgnoreCase)
                    || name.Contains("Update.exe", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                var rel = Path.GetRelativePath(source, f);
                if (ProtectedRelativePaths.Contains(rel))
                {
                    return false;
                }

                // قاعدة البيانات والمرفقات في المجلد data — لا تُستبدل
                if (rel.StartsWith("data" + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    // Example: data\database\lanreren.db splits to
                    // ["data","database","lanreren.db"] and is skipped, while data\readme.txt
                    // gives parts[1]="readme.txt" and is copied.
                    var parts = rel.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    if (parts.Length >= 2 && parts[1] is "database" or "attachments")
                    {
                        return false;
                    }
                }

                return true;
            })
            .ToList();

        // Max(…,1) keeps the percent formula from dividing by zero. With no files the loop body
        // never runs.
        var total = Math.Max(files.Count, 1);
        var copied = 0;

        foreach (var file in files)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var rel = Path.GetRelativePath(source, file);
            var target = Path.Combine(dest, rel);
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);

            CopyFileSafe(file, target, log);

            copied++;
            // Logs the first file, the last, and every 40th. With 100 files that is 1, 40, 80 and
            // 100.
            if (copied == 1 || copied == total || copied % 40 == 0)
            {
                log($"نسخ {copied}/{total}: {rel}");
            }

            // Maps the copy onto 5–65%. Example: 50 of 100 gives 5 + round(0.5·60) = 35.
            var pct = 5 + (int)Math.Round((double)copied / total * 60);
            Report(progress, pct, $"نسخ الملفات ({copied}/{total})");

            // The copies are synchronous, so yielding every 12 files lets the caller's context
            // process queued work.
            if (copied % 12 == 0)
            {
                await Task.Yield();
            }
        }
    }

    /// <summary>
    /// Retries a locked or read-only target with growing waits of 350, 700, 1050, 1400 and 1750 ms.
    /// On the sixth attempt the exception filters no longer match and the error propagates. Other
    /// exception types fail at once.
    /// </summary>
    private static void CopyFileSafe(string source, string target, Action<string> log)
    {
        const int attempts = 6;
        for (var attempt = 1; attempt <= attempts; attempt++)
        {
            try
            {
                if (File.Exists(target))
                {
                    // Clears read-only or hidden attributes that would make an overwrite fail.
                    File.SetAttributes(target, FileAttributes.Normal);
                }

                File.Copy(source, target, overwrite: true);
                return;
            }
            catch (IOException) when (attempt < attempts)
            {
                log($"ملف مقفول، إعادة المحاولة ({attempt}/{attempts - 1}): {Path.GetFileName(target)}");
                Thread.Sleep(350 * attempt);
            }
            catch (UnauthorizedAccessException) when (attempt < attempts)
            {
                Thread.Sleep(350 * attempt);
            }
        }

        File.Copy(source, target, overwrite: true);
    }

    /// <summary>
    /// Makes sure the update can reach the database: it returns at once if a connection works,
    /// otherwise starts the engine and rechecks once after 500 ms. Throws if it still cannot
    /// connect.
    /// </summary>
    private static async Task EnsureSqlAnywhereRunningAsync(
        SetupOptions options,
        string dest,
        Action<string> log,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var dbFile = SetupConnectionBuilder.ResolveDatabaseFile(dest, options);
        // Falls back to engine name "lanreren" and port 2638 when the options leave them blank or
        // non-positive. The host is fixed to 127.0.0.1.
        var engineName = string.IsNullOrWhiteSpace(options.EngineName) ? "lanreren" : options.EngineName;
        var deployment = new SqlAnywhereDeployment
        {
            Mode = SqlAnywhereDeployment.ParseMode(options.SqlAnywhereMode),
            EngineName = engineName,
            DatabaseFile = dbFile,
            ServerHost = "127.0.0.1",
            Port = options.SqlAnywherePort > 0 ? options.SqlAnywherePort : 2638,
            Utf8 = true,
        };

        SqlAnywhereUserDsn.EnsureUserDsn(deployment);

        if (SqlAnywhereRules.CanConnect(deployment, null, null, null, null))
        {
            log("قاعدة البيانات متصلة.");
            return;
        }

        log("تشغيل محرك SQL Anywhere...");
        // The tray autostart route is tried first. The direct start with DBA credentials is used
        // only when it reports failure.
        if (!SqlAnywhereTrayAutostart.TryEnsureRunning(deployment, log))
        {
            SqlAnywhereRules.EnsureStarted(
                deployment,
                options.DbaUser,
                options.DbaPassword);
        }

        await Task.Delay(500, cancellationToken);
        if (!SqlAnywhereRules.CanConnect(deployment, null, null, null, null))
        {
            throw new InvalidOperationException("تعذر الاتصال بقاعدة البيانات لتحديث الهيكل.");
        }
    }

    /// <summary>
    /// Points the shared static SqlAnywhereRules.ExtraBinDirectory at the runtime shipped inside
    /// the install, but only when that folder passes the bin-directory check.
    /// </summary>
    private static void BindBundledSqlAnywhere(string dest, Action<string> log)
    {
        var runtimeDir = Path.Combine(dest, "runtime", "sqlanywhere");
        if (SqlAnywhereRules.IsBinDirectory(runtimeDir))
        {
            SqlAnywhereRules.ExtraBinDirectory = runtimeDir;
            log("SQL Anywhere المضمّن: " + runtimeDir);
        }
    }

    /// <summary>
    /// Overwrites data\UPDATE.txt on each run. The copy step never touches this file because it is
    /// protected. The summary lines appear only for database roles.
    /// </summary>
    private static void WriteUpdateNotes(
        string dest,
        string version,
        DatabaseUpgradeSummary? summary,
        Action<string> log)
    {
        var dataDir = Path.Combine(dest, "data");
        Directory.CreateDirectory(dataDir);
        var path = Path.Combine(dataDir, "UPDATE.txt");
        var now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("TELRINIA — سجل التحديث");
        sb.AppendLine("=====================");
        sb.AppendLine();
        sb.AppendLine("التاريخ: " + now);
        sb.AppendLine("الإصدار: " + version);
        if (summary is not null)
        {
            sb.AppendLine("مخطط البرنامج: " + summary.ProgramSchema);
            sb.AppendLine("عناصر مطلوبة قبل التحديث: " + summary.PendingBefore);
            sb.AppendLine("عناصر متبقية بعد التحديث: " + summary.PendingAfter);
            if (summary.LastUpgradeAt is not null)
            {
                sb.AppendLine("آخر ترقية مسجّلة: " + summary.LastUpgradeAt.Value.ToLocalTime());
            }
        }

        sb.AppendLine();
        sb.AppendLine("تم تحديث ملفات التطبيق دون حذف قاعدة البيانات أو المرفقات.");
        File.WriteAllText(path, sb.ToString(), System.Text.Encoding.UTF8);
        log("تم حفظ سجل التحديث في data\\UPDATE.txt");
    }

    /// <summary>
    /// Registers only when the uninstaller exists in the install folder after the copy. Otherwise
    /// the existing entry is left unchanged.
    /// </summary>
    private static void RegisterProgramsEntry(string dest, string version, Action<string> log)
    {
        var uninstallSrc = Path.Combine(dest, "TELRINIA-Uninstall.exe");
        if (!File.Exists(uninstallSrc))
        {
            return;
        }

        UninstallRegistry.Register(dest, uninstallSrc, version);
        log("تم تحديث تسجيل TELRINIA في «إضافة أو إزالة البرامج».");
    }

    /// <summary>
    /// Starts the tray minimised with the API autostart flag. A start failure is logged as a
    /// warning rather than failing a completed update.
    /// </summary>
    private static void TryLaunchApiTray(string dest, Action<string> log)
    {
        var tray = Path.Combine(dest, "TELRINIA-ApiTray.exe");
        if (!File.Exists(tray))
        {
            return;
        }

        try
        {
            Process.Start(new ProcessStartInfo(tray, "--minimized --autostart-api")
            {
                WorkingDirectory = dest,
                UseShellExecute = false,
            });
            log("تم تشغيل TELRINIA-ApiTray.");
        }
        catch (Exception ex)
        {
            log("تحذير: تعذر تشغيل TELRINIA-ApiTray: " + ex.Message);
        }
    }

    /// <summary>
    /// Launches the role's executable only when requested and present. Client roles ask
    /// WindowsInstallRules for the launcher name. Unlike TryLaunchApiTray, a start failure here is
    /// not caught.
    /// </summary>
    private static void MaybeLaunch(SetupOptions options, string dest, Action<string> log)
    {
        if (!options.LaunchWhenDone)
        {
            return;
        }

        var exe = options.Role switch
        {
            LanInstallRole.Server => Path.Combine(dest, "TELRINIA-ApiTray.exe"),
            LanInstallRole.Client => Path.Combine(dest, WindowsInstallRules.ResolveClientLauncherExe(dest)),
            _ => Path.Combine(dest, "TELRINIA.exe"),
        };

        if (!File.Exists(exe))
        {
            return;
        }

        Process.Start(new ProcessStartInfo(exe) { UseShellExecute = true, WorkingDirectory = dest });
        log("تم تشغيل " + Path.GetFileName(exe) + ".");
    }

    private static void Report(IProgress<InstallProgress>? progress, int percent, string step)
    {
        // Clamps to 0–100 and does nothing when the caller passed no progress sink.
        progress?.Report(new InstallProgress(Math.Clamp(percent, 0, 100), step));
    }

    /// <summary>
    /// Builds the missing-payload message from the installer's own directory plus "payload", the
    /// same location the error text tells the user to check.
    /// </summary>
    public static string UpdateMissingPayloadMessage()
    {
        var expected = Path.Combine(InstallerEngine.GetInstallerDirectory(), "payload");
        return "مجلد payload غير موجود بجانب برنامج التحديث.\n\n"
               + "المسار المتوقّع:\n" + expected + "\n\n"
               + "استخدم حزمة التحديث من TELRINIA-Windows-Update.zip (فك الضغط أولاً).\n"
               + "يجب أن يكون TELRINIA-Update.exe ومجلد payload في نفس المجلد.";
    }
}
