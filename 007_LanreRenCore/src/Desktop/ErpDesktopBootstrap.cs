/*
 * Starts the local desktop stack in order: the SQL Anywhere database, then the TELRINIA-ApiTray
 * helper, then LanreRen.Host directly if the tray has not brought the API up. Readiness is judged
 * by ErpStartupSequence's repeated probes of the host endpoint. Each entry point first checks
 * whether the API is already stable, so a running stack is reused without starting anything. The
 * Session returned by EnsureStackAsync records what was launched and which deployment applies, so
 * Dispose can stop only what the shutdown policy allows. Processes are found and stopped by
 * executable name across the whole machine.
 */
using System.Diagnostics;
using LanreRen.Core.Data;

namespace LanreRen.Core.Desktop;

/// <summary>خدمات تشغيل النسخة المكتبية: القاعدة ثم LanreRen.Host ثم جاهزية الـ API.</summary>
public static class ErpDesktopBootstrap
{
    /// <summary>
    /// Holds the per-run state that EnsureStackAsync fills in; Dispose reads it to decide what to
    /// tear down.
    /// </summary>
    public sealed class Session : IDisposable
    {
        private string _contentRoot = "";
        private SqlAnywhereDeployment? _deployment;

        /// <summary>
        /// True only when EnsureApiTrayProcess started a new tray in this run. It is false if a
        /// tray was already running or no tray executable was found.
        /// </summary>
        public bool LaunchedApiTray { get; internal set; }
        internal bool StartedHostProcess { get; set; }
        /// <summary>
        /// Copied from DesktopShutdownRules when the session is created. As shown, that method
        /// returns false, so Dispose returns at once and leaves the database, host and tray
        /// running.
        /// </summary>
        internal bool StopLocalStackOnExit { get; set; }

        internal string ContentRoot
        {
            get => _contentRoot;
            set => _contentRoot = value;
        }

        internal SqlAnywhereDeployment? Deployment
        {
            get => _deployment;
            set => _deployment = value;
        }

        /// <summary>
        /// Stops things in reverse order of start: the host first, then the managed local engine,
        /// then the tray. The engine is skipped for NetworkClient, and the tray is stopped only if
        /// this session launched it.
        /// </summary>
        public void Dispose()
        {
            if (!StopLocalStackOnExit)
                return;

            // Every LanreRen.Host process on the machine is killed by name, not just one this
            // session started.
            ErpDesktopBootstrap.StopHost();
            if (Deployment is not null
                && Deployment.Mode != SqlAnywhereDeploymentMode.NetworkClient
                && SqlAnywhereRules.IsManagedEngine(Deployment.EngineName))
            {
                SqlAnywhereRules.StopEngineOnDesktopExit(Deployment.EngineName);
            }

            if (LaunchedApiTray)
            {
                ErpDesktopBootstrap.TryStopApiTray();
            }
        }
    }

    /// <summary>
    /// تشغيل القاعدة + LanreRen.Host وانتظار ‎GET /v1/health/ready‎ (احتفاظ العملية بالوضع المحلي فقط).
    /// </summary>
    public static async Task<Session> EnsureStackAsync(
        string contentRoot,
        Action<string>? status = null,
        CancellationToken cancellationToken = default)
    {
        var session = new Session { ContentRoot = contentRoot };
        // The shutdown policy is fixed before any startup work, so the session carries it even
        // when the API was already up.
        ApplyDesktopShutdownPolicy(session, contentRoot);
        var endpoint = HostEndpointResolver.TryLoadSaved(contentRoot) ?? HostEndpoint.ForPort(HostEndpointResolver.PreferredPort);

        // An already stable API means nothing is started; the deployment is only loaded from saved
        // settings so that Dispose knows which engine applies.
        if (await ErpStartupSequence.IsApiStableAsync(endpoint, cancellationToken))
        {
            status?.Invoke("الخدمة تعمل بالفعل…");
            session.Deployment = LoadLocalDeployment(contentRoot);
            return session;
        }

        // The database must be stable before the tray or host is launched; this call throws if it
        // does not settle.
        var deployment = await ErpStartupSequence.EnsureDatabaseStableAsync(contentRoot, status, cancellationToken);
        status?.Invoke("جاري تشغيل TELRINIA-ApiTray…");
        session.LaunchedApiTray = EnsureApiTrayProcess(contentRoot);

        // Polls for up to 45 seconds: every 150 ms for the first 10 seconds, then every 400 ms.
        // Each poll is itself two probes 200 ms apart, so one round takes at least about 350 ms
        // early on.
        var trayDeadline = DateTime.UtcNow.AddSeconds(45);
        var fastUntil = DateTime.UtcNow.AddSeconds(10);
        while (DateTime.UtcNow < trayDeadline)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (await ErpStartupSequence.IsApiStableAsync(endpoint, cancellationToken))
            {
                session.Deployment = deployment;
                return session;
            }

            var interval = DateTime.UtcNow < fastUntil ? 150 : 400;
            await Task.Delay(interval, cancellationToken);
        }

        // Falls back to starting LanreRen.Host directly when the tray has not brought the API up
        // within the deadline.
        await ErpStartupSequence.EnsureApiStableAsync(contentRoot, deployment, status, cancellationToken);
        // Set once the fallback returns, to mark that the direct-host path was taken.
        session.StartedHostProcess = true;
        session.Deployment = deployment;
        return session;
    }

    /// <summary>
    /// Stops the managed local engine only when the shutdown policy allows it and the deployment is
    /// not NetworkClient. With the policy returning false as shown, this returns immediately.
    /// </summary>
    public static void StopLocalDatabase(string contentRoot)
    {
        if (!DesktopShutdownRules.StopLocalApiAndDatabaseOnDesktopExit(contentRoot))
            return;

        var deployment = LoadDeployment(contentRoot);
        if (deployment.Mode == SqlAnywhereDeploymentMode.NetworkClient)
            return;

        if (SqlAnywhereRules.IsManagedEngine(deployment.EngineName))
            SqlAnywhereRules.StopEngineOnDesktopExit(deployment.EngineName);
    }

    private static void ApplyDesktopShutdownPolicy(Session session, string contentRoot)
    {
        session.StopLocalStackOnExit = DesktopShutdownRules.StopLocalApiAndDatabaseOnDesktopExit(contentRoot);
    }

    /// <summary>
    /// Follows the EnsureStackAsync order without the tray. Returns early if the API is stable,
    /// starts the database, checks again in case the API came up meanwhile, then starts the host.
    /// It then waits up to four minutes for two consecutive ready probes.
    /// </summary>
    public static async Task EnsureDatabaseAndHostAsync(
        string contentRoot,
        CancellationToken cancellationToken = default)
    {
        var endpoint = HostEndpointResolver.TryLoadSaved(contentRoot) ?? HostEndpoint.ForPort(HostEndpointResolver.PreferredPort);
        if (await ErpStartupSequence.IsApiStableAsync(endpoint, cancellationToken))
            return;

        var deployment = await ErpStartupSequence.EnsureDatabaseStableAsync(contentRoot, cancellationToken: cancellationToken);

        if (await ErpStartupSequence.IsApiStableAsync(endpoint, cancellationToken))
            return;

        await EnsureHostProcessAsync(contentRoot, deployment, cancellationToken);
        if (!await ErpStartupSequence.WaitForApiStableAsync(endpoint, TimeSpan.FromMinutes(4), cancellationToken))
            throw new InvalidOperationException("خادم API لم يستقر بعد تشغيل LanreRen.Host.");
    }

    /// <summary>
    /// Creates the data folders and, when the install bundles a SQL Anywhere runtime, binds it
    /// before any engine call.
    /// </summary>
    public static void PrepareInstallLayout(string contentRoot)
    {
        WindowsPrerequisites.EnsureDataLayout(contentRoot);
        BindBundledSqlAnywhere(contentRoot);
    }

    public static SqlAnywhereDeployment LoadLocalDeployment(string contentRoot)
    {
        return LoadDeployment(contentRoot);
    }

    internal static Task EnsureHostProcessAsync(
        string contentRoot,
        SqlAnywhereDeployment deployment,
        CancellationToken cancellationToken = default)
    {
        return StartHostProcessAsync(contentRoot, deployment, cancellationToken);
    }

    /// <summary>
    /// Kills each process without its child tree and waits up to 5 seconds for each. Exceptions
    /// from HasExited, Kill or WaitForExit are swallowed, so one failure does not stop the loop.
    /// </summary>
    public static void StopHost()
    {
        // Resolves to "LanreRen.Host", the name GetProcessesByName expects without the extension.
        var processName = Path.GetFileNameWithoutExtension("LanreRen.Host.exe");
        foreach (var process in Process.GetProcessesByName(processName))
        {
            try
            {
                if (process.HasExited)
                    continue;

                process.Kill(entireProcessTree: false);
                process.WaitForExit(5000);
            }
            catch
            {
                // ignore stale zombies
            }
            finally
            {
                process.Dispose();
            }
        }
    }

    /// <summary>
    /// Requires LanreRen.Host.exe in contentRoot. Opens firewall rules for the host port and for
    /// SQL Anywhere, and records the catalog database file. Then launches the host hidden, passing
    /// its whole configuration as environment variables.
    /// </summary>
    private static async Task StartHostProcessAsync(
        string contentRoot,
        SqlAnywhereDeployment deployment,
        CancellationToken cancellationToken)
    {
        var hostExe = Path.Combine(contentRoot, "LanreRen.Host.exe");
        if (!File.Exists(hostExe))
            throw new InvalidOperationException("لم يُعثر على LanreRen.Host.exe في " + contentRoot);

        // The port the host is told to listen on and the endpoint probed for readiness below both
        // come from this resolved endpoint.
        var endpoint = HostEndpointResolver.Resolve(contentRoot);

        WindowsInstallRules.TryEnsureFirewallRule($"TELRINIA Host {endpoint.Port}", endpoint.Port);
        WindowsInstallRules.TryEnsureSqlAnywhereFirewallRule();

        var catalogDb = DesktopLocalCatalog.ResolveCatalogDatabaseFile(contentRoot);
        SqlAnywhereRules.TryPersistConfiguredDatabaseFile(contentRoot, catalogDb);

        var start = new ProcessStartInfo
        {
            FileName = hostExe,
            WorkingDirectory = contentRoot,
            UseShellExecute = false,
            CreateNoWindow = true
        };

        // Host عملية مستقلة — يجب تعيين بيئة التشغيل (لا تُورَّث من واجهة المدير/refit-host).
        start.Environment["ASPNETCORE_ENVIRONMENT"] = "Production";
        start.Environment["DOTNET_ENVIRONMENT"] = "Production";
        start.Environment["ASPNETCORE_URLS"] = endpoint.ListenUrl;
        start.Environment["Hosting__AllowLanClients"] = "true";
        start.Environment["Hosting__ListenUrl"] = endpoint.ListenUrl;
        start.Environment["Database__Provider"] = "SqlAnywhere";
        start.Environment["Database__SqlAnywhereEngine"] = deployment.EngineName;
        // The host is pointed at the catalog file resolved above, not at deployment.DatabaseFile.
        start.Environment["Database__SqlAnywhereFile"] = catalogDb;
        start.Environment["Database__SqlAnywhereMode"] = deployment.Mode.ToString();

        // Only NetworkServer mode adds a loopback server host and the deployment's port; other
        // modes pass just the engine name, file and mode.
        if (deployment.Mode == SqlAnywhereDeploymentMode.NetworkServer)
        {
            start.Environment["Database__SqlAnywhereServerHost"] = "127.0.0.1";
            start.Environment["Database__SqlAnywherePort"] = deployment.Port.ToString();
        }

        // Adds Data__Root, so the host uses the same data root the desktop chose.
        DesktopWritablePaths.ApplyDataRootToProcessEnvironment(start, contentRoot);

        var process = Process.Start(start)
            ?? throw new InvalidOperationException("تعذر تشغيل LanreRen.Host.exe");

        // Polls every 200 ms for up to 60 seconds. If the host exits early, the error reports its
        // exit code instead of waiting out the deadline; for example, a host that crashes at
        // startup fails on the next poll, about 200 ms later.
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (DateTime.UtcNow < deadline)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (process.HasExited)
                throw new InvalidOperationException($"توقف LanreRen.Host فوراً (رمز {process.ExitCode})");

            if (await ErpStartupSequence.IsApiStableAsync(endpoint, cancellationToken))
                return;

            await Task.Delay(200, cancellationToken);
        }

        throw new InvalidOperationException("الـ API لم يصبح جاهزاً خلال 60 ثانية.");
    }

    /// <summary>
    /// Returns false without launching when any live tray process exists, so LaunchedApiTray stays
    /// false and Dispose will not kill a tray this run did not start. Looks for the executable in
    /// contentRoot, then beside the running app, and returns false if neither has it. Returns true
    /// as soon as Process.Start is called, without waiting for the API.
    /// </summary>
    private static bool EnsureApiTrayProcess(string contentRoot)
    {
        var processName = Path.GetFileNameWithoutExtension("TELRINIA-ApiTray.exe");
        foreach (var process in Process.GetProcessesByName(processName))
        {
            try
            {
                if (!process.HasExited)
                    return false;
            }
            finally
            {
                process.Dispose();
            }
        }

        var path = Path.Combine(contentRoot, "TELRINIA-ApiTray.exe");
        if (!File.Exists(path))
        {
            var besideApp = Path.Combine(AppContext.BaseDirectory, "TELRINIA-ApiTray.exe");
            if (File.Exists(besideApp))
                path = besideApp;
        }

        if (!File.Exists(path))
            return false;

        Process.Start(new ProcessStartInfo
        {
            FileName = path,
            Arguments = "--minimized --autostart-api",
            WorkingDirectory = Path.GetDirectoryName(path) ?? contentRoot,
            UseShellExecute = false,
            CreateNoWindow = true
        });
        return true;
    }

    /// <summary>
    /// Unlike StopHost, this kills the whole process tree and waits up to 3 seconds per process;
    /// any exception is ignored.
    /// </summary>
    private static void TryStopApiTray()
    {
        var processName = Path.GetFileNameWithoutExtension("TELRINIA-ApiTray.exe");
        foreach (var process in Process.GetProcessesByName(processName))
        {
            try
            {
                if (process.HasExited)
                    continue;

                process.Kill(entireProcessTree: true);
                process.WaitForExit(3000);
            }
            catch
            {
                // ignore
            }
            finally
            {
                process.Dispose();
            }
        }
    }

    private static SqlAnywhereDeployment LoadDeployment(string contentRoot)
    {
        var saved = SqlAnywhereDeployment.Load(contentRoot);
        var dbFile = string.IsNullOrWhiteSpace(saved.DatabaseFile)
            ? SqlAnywhereRules.ResolveErpDatabaseFile(contentRoot)
            : saved.DatabaseFile;

        return saved with
        {
            EngineName = string.IsNullOrWhiteSpace(saved.EngineName) ? "lanreren" : saved.EngineName,
            DatabaseFile = Path.GetFullPath(dbFile),
            ServerHost = string.IsNullOrWhiteSpace(saved.ServerHost) ? "127.0.0.1" : saved.ServerHost,
            Port = saved.Port > 0 ? saved.Port : 2638,
            Utf8 = true
        };
    }

    /// <summary>
    /// Acts only when runtime/sqlanywhere passes the bin-directory check. The path is stored on
    /// SqlAnywhereRules and added to the runtime path before ODBC driver setup is attempted.
    /// </summary>
    private static void BindBundledSqlAnywhere(string contentRoot)
    {
        var bundled = Path.Combine(contentRoot, "runtime", "sqlanywhere");
        if (!SqlAnywhereRules.IsBinDirectory(bundled))
            return;

        SqlAnywhereRules.ExtraBinDirectory = bundled;
        SqlAnywhereRules.EnsureRuntimePath();
        try
        {
            SqlAnywhereRules.EnsureOdbcDriver();
        }
        catch
        {
            // ODBC يُكمل لاحقاً عند أول اتصال
        }
    }
}
