/*
 * Brings the database and then the API to a stable state, meaning several consecutive successful
 * checks rather than a single one. The database side connects through SqlAnywhereRules and may
 * start the engine. The API side probes HostReadinessProbe and may launch LanreRen.Host through
 * ErpDesktopBootstrap. RunLocalStackAsync chains the two, so the host starts only after the
 * database has settled; every wait honours the cancellation token.
 */
using LanreRen.Core.Data;

namespace LanreRen.Core.Desktop;

public static class ErpStartupSequence
{
    /// <summary>
    /// Consecutive successes required: three database connects 400 ms apart, or two API ready
    /// probes. Any failed check resets the count to zero.
    /// </summary>
    public const int DatabaseStableChecks = 3;
    public const int ApiStableChecks = 2;

    public static async Task<SqlAnywhereDeployment> EnsureDatabaseStableAsync(
        string contentRoot,
        Action<string>? status = null,
        CancellationToken cancellationToken = default)
    {
        var deployment = ErpDesktopBootstrap.LoadLocalDeployment(contentRoot);
        return await EnsureDatabaseStableAsync(contentRoot, deployment, status, cancellationToken);
    }

    /// <summary>
    /// Prepares the install layout, makes the database file path writable and registers a user DSN
    /// before trying to connect.
    /// </summary>
    public static async Task<SqlAnywhereDeployment> EnsureDatabaseStableAsync(
        string contentRoot,
        SqlAnywhereDeployment deployment,
        Action<string>? status = null,
        CancellationToken cancellationToken = default)
    {
        ErpDesktopBootstrap.PrepareInstallLayout(contentRoot);
        status?.Invoke("جاري تشغيل قاعدة البيانات…");

        try
        {
            // A null DatabaseFile throws here. Like any exception in this block, it is rethrown
            // below as InvalidOperationException with the original as inner exception; that
            // includes cancellation during the 20-second wait.
            deployment = deployment with
            {
                DatabaseFile = SqlAnywhereRules.ResolveWritableDatabaseFile(
                    deployment.DatabaseFile ?? throw new InvalidOperationException("Database:SqlAnywhereFile is required."))
            };
            SqlAnywhereUserDsn.EnsureUserDsn(deployment);

            if (!SqlAnywhereRules.CanConnect(deployment))
            {
                // If the connect fails and tray autostart cannot ensure the engine, the engine is
                // restarted at once. Otherwise the engine gets 20 seconds to pass three checks and
                // is restarted only if it does not.
                var restartEngine = !SqlAnywhereTrayAutostart.TryEnsureRunning(deployment, status);
                if (!restartEngine)
                    restartEngine = !await WaitForDatabaseStableAsync(deployment, cancellationToken, TimeSpan.FromSeconds(20));

                if (restartEngine)
                {
                    status?.Invoke("إعادة تشغيل محرك SQL Anywhere…");
                    SqlAnywhereRules.EnsureStarted(deployment);
                    // File resolution and DSN registration are repeated after EnsureStarted,
                    // against the restarted engine.
                    deployment = deployment with
                    {
                        DatabaseFile = SqlAnywhereRules.ResolveWritableDatabaseFile(deployment.DatabaseFile)
                    };
                    SqlAnywhereUserDsn.EnsureUserDsn(deployment);
                }
            }
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException("تعذر تشغيل محرك SQL Anywhere. شغّل TELRINIA-DbServer أولاً ثم أعد المحاولة.", ex);
        }

        status?.Invoke("انتظار استقرار قاعدة البيانات…");
        // The final gate uses the 90-second default and runs even when the first connect
        // succeeded.
        if (!await WaitForDatabaseStableAsync(deployment, cancellationToken))
        {
            throw new InvalidOperationException(
                "قاعدة البيانات لم تستقر. شغّل TELRINIA-DbServer بشكل مستقل ثم TELRINIA-ApiServer.");
        }

        status?.Invoke("قاعدة البيانات جاهزة");
        return deployment;
    }

    public static async Task<HostEndpoint> EnsureApiStableAsync(
        string contentRoot,
        SqlAnywhereDeployment? deployment = null,
        Action<string>? status = null,
        CancellationToken cancellationToken = default)
    {
        // With no deployment given, the database is brought up first.
        deployment ??= await EnsureDatabaseStableAsync(contentRoot, status, cancellationToken);

        var endpoint = HostEndpointResolver.TryLoadSaved(contentRoot) ?? HostEndpoint.ForPort(HostEndpointResolver.PreferredPort);
        if (await IsApiStableAsync(endpoint, cancellationToken))
        {
            status?.Invoke("خادم API جاهز");
            return endpoint;
        }

        status?.Invoke("جاري تشغيل خادم API…");
        // StartHostProcessAsync already waits up to 60 seconds for stability; the wait below still
        // requires two consecutive ready probes within four minutes.
        await ErpDesktopBootstrap.EnsureHostProcessAsync(contentRoot, deployment, cancellationToken);

        status?.Invoke("انتظار استقرار خادم API…");
        if (!await WaitForApiStableAsync(endpoint, TimeSpan.FromMinutes(4), cancellationToken))
        {
            throw new InvalidOperationException(
                "خادم API لم يستقر (/v1/health/ready). راجع host-startup.log أو شغّل TELRINIA-ApiServer.");
        }

        status?.Invoke("خادم API جاهز");
        return endpoint;
    }

    public static async Task<HostEndpoint> RunLocalStackAsync(
        string contentRoot,
        Action<string>? status = null,
        CancellationToken cancellationToken = default)
    {
        var deployment = await EnsureDatabaseStableAsync(contentRoot, status, cancellationToken);
        return await EnsureApiStableAsync(contentRoot, deployment, status, cancellationToken);
    }

    public static async Task<bool> WaitForDatabaseStableAsync(
        SqlAnywhereDeployment deployment,
        CancellationToken cancellationToken = default)
    {
        return await WaitForDatabaseStableAsync(
            deployment,
            cancellationToken,
            TimeSpan.FromSeconds(90));
    }

    public static async Task<bool> WaitForDatabaseStableAsync(
        SqlAnywhereDeployment deployment,
        CancellationToken cancellationToken,
        TimeSpan timeout)
    {
        // Example sequence: pass, pass, fail, pass, pass, pass returns true on the sixth check,
        // about 2 seconds plus connect time. If the deadline passes first, the result is false.
        var deadline = DateTime.UtcNow + timeout;
        var stable = 0;
        while (DateTime.UtcNow < deadline)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (SqlAnywhereRules.CanConnect(deployment))
            {
                stable++;
                if (stable >= DatabaseStableChecks)
                    return true;
            }
            else
            {
                stable = 0;
            }

            await Task.Delay(400, cancellationToken);
        }

        return false;
    }

    public static async Task<bool> WaitForApiStableAsync(
        HostEndpoint endpoint,
        TimeSpan timeout,
        CancellationToken cancellationToken = default)
    {
        var deadline = DateTime.UtcNow + timeout;
        var stable = 0;
        while (DateTime.UtcNow < deadline)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (await HostReadinessProbe.IsReadyAsync(endpoint, cancellationToken))
            {
                stable++;
                if (stable >= ApiStableChecks)
                    return true;
            }
            else
            {
                stable = 0;
            }

            await Task.Delay(250, cancellationToken);
        }

        // One last probe after the loop decides the result, so a host that becomes ready right at
        // the deadline counts even without two consecutive passes.
        return await HostReadinessProbe.IsReadyAsync(endpoint, cancellationToken);
    }

    /// <summary>
    /// Quick check: two probes 200 ms apart, returning false at the first failure, with no delay
    /// after the last probe.
    /// </summary>
    public static async Task<bool> IsApiStableAsync(HostEndpoint endpoint, CancellationToken cancellationToken = default)
    {
        for (var i = 0; i < ApiStableChecks; i++)
        {
            if (!await HostReadinessProbe.IsReadyAsync(endpoint, cancellationToken))
                return false;

            if (i + 1 < ApiStableChecks)
                await Task.Delay(200, cancellationToken);
        }

        return true;
    }
}
