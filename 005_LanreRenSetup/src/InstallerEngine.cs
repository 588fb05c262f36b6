/*
 * Installs the product from a payload folder found near the setup executable. It stops running
 * copies, copies files with per-file retries, makes sure WebView2 exists, and for the SqlAnywhere
 * provider makes sure a database runtime exists. It then creates or checks the database, seeds the
 * company, and writes production settings, a login note, a trial license, an uninstaller copy,
 * shortcuts and an Add/Remove Programs entry. InstallAsync drives these steps strictly in order
 * and reports progress as a percentage built from five weights. Paths, options and the log
 * callback are passed along explicitly, and the one shared state set here is
 * SqlAnywhereRules.ExtraBinDirectory.
 */
using System.Diagnostics;
using System.Text.Json;
using LanreRen.Core.Data;
using LanreRen.Core.Desktop;
using LanreRen.Core.Licensing;
using LanreRen.Infrastructure.Seed;

namespace LanreRen.Setup;

sealed class InstallerEngine
{
    /// <summary>
    /// Progress budget per phase, where 55+12+12+11+10 = 100: copying spans 0–55, WebView2 55–67,
    /// database creation 67–79, bootstrap 79–90 and finishing 90–100.
    /// </summary>
    const int CopyWeight = 55;
    const int WebViewWeight = 12;
    const int SqlWeight = 12;
    const int BootstrapWeight = 11;
    const int FinishWeight = 10;

    public async Task InstallAsync(SetupOptions options, Action<string> log,
        IProgress<InstallProgress>? progress, CancellationToken cancellationToken)
    {
        // Filled in before anything else so the provisioning request, appsettings and LOGIN.txt
        // all see the same tenant code derived from the company code.
        if (string.IsNullOrWhiteSpace(options.TenantCode))
            options.TenantCode = TenantCodeRules.FromCompanyCode(options.CompanyCode);

        // Checked before any process is stopped or the destination is touched, so a missing
        // payload fails with no side effects.
        var payload = FindPayload();
        if (payload == null)
            throw new InvalidOperationException(MissingPayloadMessage());

        Report(progress, 0, "تحضير التثبيت...");

        var dest = options.InstallDirectory;
        // Processes and the database engine are stopped before copying so files under dest are not
        // held open. The token given to Task.Run only cancels a step that has not started;
        // PrepareInstallDestination itself never reads it.
        await Task.Run(() => PrepareInstallDestination(dest, options, log), cancellationToken);

        log($"نسخ الملفات إلى {dest}");
        await CopyDirectoryAsync(payload, dest, log, progress, cancellationToken);

        // CreateDirectory leaves an existing folder and its contents as they are, so rerunning
        // over an existing install keeps these folders.
        Directory.CreateDirectory(Path.Combine(dest, "data", "database"));
        Directory.CreateDirectory(Path.Combine(dest, "data", "attachments"));

        Report(progress, CopyWeight, "التحقق من WebView2...");
        await Task.Run(() => EnsureWebView2(dest, log), cancellationToken);

        Report(progress, CopyWeight + WebViewWeight, "تهيئة قاعدة البيانات...");
        await Task.Run(async () =>
        {
            // The provider match is case-insensitive; any other provider skips runtime binding and
            // goes straight to provisioning.
            if (string.Equals(options.DbProvider, "SqlAnywhere", StringComparison.OrdinalIgnoreCase))
            {
                // Binds the bundled runtime or accepts a machine-wide one. The FindBinDirectory
                // check afterwards confirms that a runtime can still be resolved before
                // provisioning starts.
                BindBundledSqlAnywhere(dest, log);
                if (SqlAnywhereRules.FindBinDirectory() == null)
                    throw new InvalidOperationException(WindowsPrerequisites.MissingSqlAnywhereMessage());
            }

            log("التحقق من الاتصال وإنشاء القاعدة عند الحاجة — بلا حذف");
            await SetupDatabaseProvisioner.EnsureAsync(options, dest, log, cancellationToken);
        }, cancellationToken);

        // Evaluates to 79, the start of the bootstrap band that ends at the fixed 90 reported
        // next.
        var bootstrapBase = CopyWeight + WebViewWeight + SqlWeight;
        Report(progress, bootstrapBase, "تهيئة قاعدة البيانات وإنشاء الشركة...");
        await Task.Run(async () =>
        {
            // Uses the same connection builder that WriteProductionSettings uses later, so the
            // seeded database and the written settings point at the same place.
            await InstallBootstrapper.BootstrapAsync(
                SetupConnectionBuilder.Build(options, dest),
                options.DbProvider,
                options.ToProvisionRequest(),
                options.LoadSampleData,
                options.LoadActivityCoa,
                log,
                cancellationToken);
        }, cancellationToken);

        Report(progress, 90, "إنهاء الإعداد...");
        await Task.Run(() =>
        {
            // Two 16-byte GUIDs encode to 24 Base64 characters each, giving a 48-character signing
            // key that is new on every install.
            var jwt = Convert.ToBase64String(Guid.NewGuid().ToByteArray()) +
                      Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            WriteProductionSettings(dest, options, jwt);
            WriteLoginHints(dest, options, log);
            try
            {
                // Starts a 15-day trial from the current UTC time. A failure here is only logged
                // and does not stop the install.
                var license = LicenseStore.Machine().StartTrial(DateTimeOffset.UtcNow, 15);
                log(license.IsTrial
                    ? "تم تفعيل النسخة التجريبية لمدة 15 يوماً."
                    : license.Message);
            }
            catch (Exception ex)
            {
                log("تعذر بدء الفترة التجريبية: " + ex.Message);
            }

            // The uninstaller is copied before shortcuts and registration because both look for
            // TELRINIA-Uninstall.exe in dest.
            DeployUninstaller(dest, log);
            WriteShortcuts(dest, log);
            RegisterProgramsEntry(dest, log);
        }, cancellationToken);

        Report(progress, 100, "اكتمل التثبيت");
        log("اكتمل التثبيت الموحّد (النظام + قاعدة البيانات).");

        // Launch is skipped silently when the main executable is not among the installed files.
        if (options.LaunchWhenDone)
        {
            var exe = Path.Combine(dest, "TELRINIA.exe");
            if (File.Exists(exe))
            {
                Process.Start(new ProcessStartInfo(exe) { UseShellExecute = true });
                log("تم تشغيل TELRINIA.");
            }
        }
    }

    /// <summary>
    /// Prefers the running executable's path, then the WinForms executable path, then the app base
    /// directory, so the payload is looked up beside the setup file itself.
    /// </summary>
    public static string GetInstallerDirectory()
    {
        if (!string.IsNullOrWhiteSpace(Environment.ProcessPath))
            return Path.GetDirectoryName(Environment.ProcessPath)!;
        if (!string.IsNullOrWhiteSpace(Application.ExecutablePath))
            return Path.GetDirectoryName(Application.ExecutablePath)!;
        return AppContext.BaseDirectory;
    }

    public static string ExpectedPayloadPath() => Path.Combine(GetInstallerDirectory(), "payload");

    /// <summary>
    /// Tries four locations in order: beside the setup executable, beside the app base directory,
    /// one level above the setup folder, and dist\windows-installer\payload five levels above the
    /// base directory. Paths are normalized and deduplicated case-insensitively, so a folder
    /// reached two ways is checked once. The first existing folder wins, and null means none exist.
    /// </summary>
    public static string? FindPayload()
    {
        var install = GetInstallerDirectory();
        var candidates = new[]
        {
            ExpectedPayloadPath(),
            Path.Combine(AppContext.BaseDirectory, "payload"),
            Path.GetFullPath(Path.Combine(install, "..", "payload")),
            Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "dist", "windows-installer", "payload")),
        };

        foreach (var candidate in candidates.Select(Path.GetFullPath).Distinct(StringComparer.OrdinalIgnoreCase))
        {
            if (Directory.Exists(candidate))
                return candidate;
        }

        return null;
    }

    /// <summary>
    /// Builds the error used when FindPayload returns null. It names only the expected path beside
    /// the setup executable, not the other candidates.
    /// </summary>
    public static string MissingPayloadMessage()
    {
        var expected = ExpectedPayloadPath();
        return "مجلد payload غير موجود بجانب المنصّب.\n\n" +
               "المسار المتوقّع:\n" + expected + "\n\n" +
               "استخدم الحزمة الكاملة من TELRINIA-Windows-Setup.zip (فك الضغط أولاً).\n" +
               "يجب أن يكون TELRINIA-Setup.exe ومجلد payload في نفس المجلد.\n" +
               "لا تشغّل المنصّب من dist\\setup-publish لوحده.";
    }

    /// <summary>
    /// Null progress is ignored and the percent is clamped to 0–100, so callers can pass computed
    /// values without their own bounds checks.
    /// </summary>
    static void Report(IProgress<InstallProgress>? progress, int percent, string step)
        => progress?.Report(new InstallProgress(Math.Clamp(percent, 0, 100), step));

    /// <summary>
    /// The engine is stopped by name first. If an earlier install left a bundled runtime in dest,
    /// that runtime is set as ExtraBinDirectory and the stop is tried again with it. After
    /// processes are killed, the method waits 500 ms before returning to the copy step.
    /// </summary>
    static void PrepareInstallDestination(string dest, SetupOptions options, Action<string> log)
    {
        dest = Path.GetFullPath(dest);
        SqlAnywhereRules.TryStopEngine(options.EngineName);

        if (Directory.Exists(dest))
        {
            var bundled = Path.Combine(dest, "runtime", "sqlanywhere");
            if (SqlAnywhereRules.IsBinDirectory(bundled))
            {
                SqlAnywhereRules.ExtraBinDirectory = bundled;
                SqlAnywhereRules.TryStopEngine(options.EngineName);
            }
        }

        StopInstallProcesses(dest, log);
        Thread.Sleep(500);
    }

    /// <summary>
    /// Kills every matching process for the four names together with its child processes, waiting
    /// up to 8 seconds for each. Errors for a single process are swallowed so one inaccessible
    /// process does not end the install, and each Process handle is disposed either way.
    /// </summary>
    static void StopInstallProcesses(string installDirectory, Action<string> log)
    {
        foreach (var name in new[] { "TELRINIA", "LanreRen.Host", "dbeng17", "dbsrv17" })
        {
            foreach (var p in Process.GetProcessesByName(name))
            {
                try
                {
                    if (ShouldStopProcess(p, installDirectory))
                    {
                        p.Kill(entireProcessTree: true);
                        p.WaitForExit(8000);
                        log($"إيقاف العملية قبل التحديث: {name}");
                    }
                }
                catch
                {
                    // ignore
                }
                finally
                {
                    p.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Database engine processes are stopped wherever they run from. Application processes are
    /// stopped only when their main module path starts with the install directory. When that path
    /// cannot be read, they are stopped by name alone.
    /// </summary>
    static bool ShouldStopProcess(Process process, string installDirectory)
    {
        if (process.ProcessName.Equals("dbeng17", StringComparison.OrdinalIgnoreCase)
            || process.ProcessName.Equals("dbsrv17", StringComparison.OrdinalIgnoreCase))
            return true;

        try
        {
            var path = process.MainModule?.FileName;
            return path != null && path.StartsWith(installDirectory, StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return process.ProcessName.Equals("TELRINIA", StringComparison.OrdinalIgnoreCase)
                   || process.ProcessName.Equals("LanreRen.Host", StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Copies every payload file except any named TELRINIA-Setup.exe. It recreates the relative
    /// folder layout under dest and checks cancellation before each file.
    /// </summary>
    static async Task CopyDirectoryAsync(string source, string dest, Action<string> log,
        IProgress<InstallProgress>? progress, CancellationToken cancellationToken)
    {
        var files = Directory.GetFiles(source, "*", SearchOption.AllDirectories)
            .Where(f => !Path.GetFileName(f).Equals("TELRINIA-Setup.exe", StringComparison.OrdinalIgnoreCase))
            .ToList();

        // Kept at least 1 so the percentage never divides by zero. With an empty payload the loop
        // does not run and no copy progress is reported.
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
            // Logs the first file, the last file and every 25th; with 60 files that is files 1,
            // 25, 50 and 60.
            if (copied == 1 || copied == total || copied % 25 == 0)
                log($"نسخ {copied}/{total}: {rel}");

            // Scales copy progress into the 0–55 band. For example, 30 of 60 files gives 0.5 × 55
            // = 27.5, which Math.Round rounds to even, so 28 is reported.
            var percent = (int)Math.Round(copied / (double)total * CopyWeight);
            Report(progress, percent, $"نسخ الملفات ({copied}/{total})");

            // Yields once every tenth copied file, since FinishWeight is 10. The copy itself is
            // synchronous, so these are the only points where the loop gives up its thread.
            if (copied % FinishWeight == 0)
                await Task.Yield();
        }
    }

    /// <summary>
    /// Tries up to six copies, first clearing read-only and other attributes on an existing target.
    /// On attempts 1–5, a locked or access-denied failure waits 350 ms × attempt (350, 700, 1050,
    /// 1400, 1750 ms, about 5.25 s in all) before retrying. Only IOException retries are logged,
    /// numbered 1/5 to 5/5. A failure on the sixth attempt is not caught by these filters and
    /// leaves the method.
    /// </summary>
    static void CopyFileSafe(string source, string target, Action<string> log)
    {
        const int attempts = 6;
        for (var attempt = 1; attempt <= attempts; attempt++)
        {
            try
            {
                if (File.Exists(target))
                    File.SetAttributes(target, FileAttributes.Normal);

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

        // Locked (antivirus, Explorer, or service): replace via temp + rename
        if (File.Exists(target))
        {
            var pending = target + ".pending-" + Guid.NewGuid().ToString("N")[..8];
            try
            {
                File.Move(target, pending, overwrite: true);
                File.Copy(source, target, overwrite: false);
                TryDeleteQuiet(pending);
                return;
            }
            catch
            {
                TryDeleteQuiet(pending);
            }
        }

        File.Copy(source, target, overwrite: true);
    }

    /// <summary>
    /// Clears attributes before deleting so read-only files can be removed; any error is ignored.
    /// </summary>
    static void TryDeleteQuiet(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);
                File.Delete(path);
            }
        }
        catch
        {
            // best effort
        }
    }

    /// <summary>
    /// A runtime under dest\runtime\sqlanywhere takes priority and is set as ExtraBinDirectory.
    /// Otherwise a machine-wide install is accepted as found, and with neither the install stops
    /// with the missing-runtime message.
    /// </summary>
    static void BindBundledSqlAnywhere(string dest, Action<string> log)
    {
        var bundled = Path.Combine(dest, "runtime", "sqlanywhere");
        if (SqlAnywhereRules.IsBinDirectory(bundled))
        {
            SqlAnywhereRules.ExtraBinDirectory = bundled;
            log("وقت تشغيل SQL Anywhere المضمّن: " + bundled);
            return;
        }

        var onMachine = SqlAnywhereRules.FindBinDirectory();
        if (onMachine != null)
        {
            log("SQL Anywhere المثبّت على الجهاز: " + onMachine);
            return;
        }

        throw new InvalidOperationException(WindowsPrerequisites.MissingSqlAnywhereMessage());
    }

    /// <summary>
    /// Does nothing when WebView2 is already detected. Otherwise it runs the bundled bootstrapper
    /// silently and waits up to 300,000 ms (five minutes). A timeout, a non-zero exit code or a
    /// failed re-detection afterwards all raise the same missing-WebView2 error.
    /// </summary>
    static void EnsureWebView2(string dest, Action<string> log)
    {
        if (WindowsPrerequisites.TryDetectWebView2())
        {
            log("تم العثور على WebView2.");
            return;
        }

        var bootstrapper = Path.Combine(dest, WindowsInstallRules.BundledWebView2RelativePath);
        if (!File.Exists(bootstrapper))
            throw new InvalidOperationException(WindowsPrerequisites.MissingWebView2Message());

        log("تثبيت WebView2 من الحزمة...");
        var psi = new ProcessStartInfo
        {
            FileName = bootstrapper,
            Arguments = "/silent /install",
            UseShellExecute = false,
            CreateNoWindow = true,
        };

        using var process = Process.Start(psi)
            ?? throw new InvalidOperationException(WindowsPrerequisites.MissingWebView2Message());
        if (!process.WaitForExit(300_000) || process.ExitCode != 0)
            throw new InvalidOperationException(WindowsPrerequisites.MissingWebView2Message());

        if (!WindowsPrerequisites.TryDetectWebView2())
            throw new InvalidOperationException(WindowsPrerequisites.MissingWebView2Message());

        log("اكتمل تثبيت WebView2.");
    }

    /// <summary>
    /// Writes appsettings.Production.json into dest from the options used for provisioning. The
    /// engine name defaults to lanreren when blank, and the port is fixed at 2638.
    /// </summary>
    static void WriteProductionSettings(string dest, SetupOptions options, string jwt)
    {
        var connection = SetupConnectionBuilder.Build(options, dest);
        var dbFile = SetupConnectionBuilder.ResolveDatabaseFile(dest, options);
        var engineName = string.IsNullOrWhiteSpace(options.EngineName) ? "lanreren" : options.EngineName;

        var dbSection = new Dictionary<string, string>
        {
            ["Provider"] = options.DbProvider,
            ["SqlAnywhereMode"] = "Personal",
            ["SqlAnywhereFile"] = dbFile,
            ["SqlAnywhereEngine"] = engineName,
            ["SqlAnywhereServerHost"] = options.DbServer,
            ["SqlAnywherePort"] = "2638",
            ["SqlAnywhereUtf8"] = "true",
            ["SqlAnywhereUser"] = options.DbaUser,
            ["SqlAnywherePassword"] = options.DbaPassword,
        };

        // The ConnectionStrings entries use index initializers, which call the setter, so a
        // provider named Default overwrites that entry instead of throwing.
        var settings = new Dictionary<string, object?>
        {
            ["Database"] = dbSection,
            ["ConnectionStrings"] = new Dictionary<string, string>
            {
                ["Default"] = connection,
                [options.DbProvider] = connection,
            },
            ["Jwt"] = new Dictionary<string, object?>
            {
                ["Issuer"] = "lanreren",
                ["Audience"] = "lanreren",
                ["SigningKey"] = jwt.Length >= 32 ? jwt : jwt + "TELRINIA-SIGNING-KEY-PAD!!",
                ["ExpiryMinutes"] = 480,
            },
            ["Cors"] = new Dictionary<string, object?>
            {
                ["Origins"] = WindowsInstallRules.DefaultCorsOrigins,
            },
            ["Packages"] = new Dictionary<string, string> { ["Root"] = "packages" },
            ["Data"] = new Dictionary<string, string> { ["Root"] = "data" },
            ["Setup"] = new Dictionary<string, object?>
            {
                ["ProvisionedFromSetup"] = true,
                ["LoadSampleData"] = options.LoadSampleData,
                ["LoadActivityCoa"] = options.LoadActivityCoa,
                ["CompanyCode"] = options.CompanyCode,
                ["CompanyName"] = options.CompanyName,
                ["IndustryCode"] = options.IndustryCode,
                ["TenantCode"] = options.TenantCode,
                ["AdminEmail"] = options.AdminEmail,
            },
            ["EInvoice"] = new Dictionary<string, object?>
            {
                ["Mode"] = "LocalSimulation",
            },
            ["AllowedHosts"] = "*",
        };

        // Encoding.UTF8 makes File.WriteAllText put a byte-order mark at the start of the file.
        var json = JsonSerializer.Serialize(settings, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(Path.Combine(dest, "appsettings.Production.json"), json, System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Writes data\LOGIN.txt with CRLF line endings. It recomputes the tenant code from the company
    /// code when blank, so it does not depend on InstallAsync having filled it.
    /// </summary>
    static void WriteLoginHints(string dest, SetupOptions options, Action<string> log)
    {
        var dataDir = Path.Combine(dest, "data");
        Directory.CreateDirectory(dataDir);
        var tenant = string.IsNullOrWhiteSpace(options.TenantCode)
            ? TenantCodeRules.FromCompanyCode(options.CompanyCode)
            : options.TenantCode;
        var text =
            "TELRINIA — بيانات الدخول بعد التثبيت\r\n=====================================\r\n\r\n" +
            "المستأجر (Tenant): " + tenant + "\r\n" +
            "البريد: " + options.AdminEmail + "\r\n" +
            // Only the setup's public default password is written out; a password typed in stays out.
            "كلمة المرور: " + (options.AdminPassword == new SetupOptions().AdminPassword ? options.AdminPassword : "كما أُدخلت أثناء التثبيت") + "\r\n" +
            "\r\nاحفظ هذا الملف في مكان آمن، ثم غيّر كلمة المرور من داخل النظام.\r\n" +
            "ملاحظة: DEMO / admin@demo.local للتطوير فقط — لا تُنشأ تلقائياً بعد التثبيت.\r\n";
        File.WriteAllText(Path.Combine(dataDir, "LOGIN.txt"), text, System.Text.Encoding.UTF8);
        log($"تم حفظ بيانات الدخول في data\\LOGIN.txt (المستأجر: {tenant}).");
    }

    /// <summary>
    /// Copies the running setup executable into dest as TELRINIA-Uninstall.exe. When the process
    /// path is unknown or missing on disk, nothing is copied and WriteShortcuts later adds no
    /// uninstall shortcut.
    /// </summary>
    static void DeployUninstaller(string dest, Action<string> log)
    {
        var current = Environment.ProcessPath;
        if (string.IsNullOrWhiteSpace(current) || !File.Exists(current))
            return;

        var uninst = Path.Combine(dest, "TELRINIA-Uninstall.exe");
        File.Copy(current, uninst, overwrite: true);
        log("تم نسخ برنامج الإزالة.");
    }

    /// <summary>
    /// Falls back to the running executable as the uninstall command when the copy is missing. The
    /// version comes from this assembly in three parts, or 1.0.0 when it has none.
    /// </summary>
    static void RegisterProgramsEntry(string dest, Action<string> log)
    {
        var uninst = Path.Combine(dest, "TELRINIA-Uninstall.exe");
        if (!File.Exists(uninst))
            uninst = Environment.ProcessPath ?? uninst;

        var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "1.0.0";
        UninstallRegistry.Register(dest, uninst, version);
        log("تم تسجيل TELRINIA في «إضافة أو إزالة البرامج».");
    }

    /// <summary>
    /// Makes no shortcuts when TELRINIA.exe is missing from dest. Shortcuts go to the all-users
    /// Start Menu and Desktop, and the uninstall shortcut is added only when the uninstaller copy
    /// exists, passing /UNINSTALL.
    /// </summary>
    static void WriteShortcuts(string dest, Action<string> log)
    {
        var exe = Path.Combine(dest, "TELRINIA.exe");
        if (!File.Exists(exe))
            return;

        var start = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "Programs", "TELRINIA");
        Directory.CreateDirectory(start);

        var desktop = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);

        CreateShortcut(Path.Combine(start, "TELRINIA.lnk"), exe);
        CreateShortcut(Path.Combine(desktop, "TELRINIA.lnk"), exe);

        var uninst = Path.Combine(dest, "TELRINIA-Uninstall.exe");
        if (File.Exists(uninst))
            CreateShortcut(Path.Combine(start, "إزالة TELRINIA.lnk"), uninst, "/UNINSTALL");

        log("تم إنشاء اختصارات قائمة ابدأ وسطح المكتب.");
    }

    /// <summary>
    /// Creates a .lnk through the WScript.Shell COM object, using a PowerShell script sent on
    /// standard input via -Command -, so paths never travel on the command line. Each value sits in
    /// a single-quoted PowerShell string, where a quote is escaped by doubling it; for example,
    /// C:\It's\app.exe becomes C:\It''s\app.exe. The argument line starts with a newline so it
    /// forms its own statement.
    /// </summary>
    static void CreateShortcut(string linkPath, string target, string? arguments = null)
    {
        var argsLine = string.IsNullOrWhiteSpace(arguments)
            ? string.Empty
            : "\n$s.Arguments = '" + arguments.Replace("'", "''") + "'";
        var script = $"""
$ws = New-Object -ComObject WScript.Shell
$s = $ws.CreateShortcut('{linkPath.Replace("'", "''")}')
$s.TargetPath = '{target.Replace("'", "''")}'
$s.WorkingDirectory = '{Path.GetDirectoryName(target)!.Replace("'", "''")}'
$s.IconLocation = '{target.Replace("'", "''")},0'
$s.Description = 'TELRINIA'{argsLine}
$s.Save()
""";
        var psi = new ProcessStartInfo
        {
            FileName = "powershell",
            Arguments = "-NoProfile -NonInteractive -Command -",
            UseShellExecute = false,
            RedirectStandardInput = true,
            CreateNoWindow = true,
        };
        // A failed start returns silently, the exit code is never read and the wait is capped at
        // 15 seconds, so a shortcut failure does not stop the install.
        using var process = Process.Start(psi);
        if (process == null)
            return;
        process.StandardInput.Write(script);
        process.StandardInput.Close();
        process.WaitForExit(15_000);
    }
}

/// <summary>
/// Progress snapshot holding the percentage, already clamped to 0–100 when built by Report, and the
/// text of the current step.
/// </summary>
readonly record struct InstallProgress(int Percent, string Step);
