/*
 * Probes the local host over HTTP to tell whether it is listening and fully ready. Every probe
 * reuses one pooled handler and client, so polling keeps connections alive. IsReady requires the
 * health URL and then the ready URL to succeed. WaitUntilReady loops over these checks and reports
 * progress. FetchReadinessAsync parses the ready body into a HostReadinessDiagnostic even on error
 * codes. Exceptions and timeouts become false or null instead of escaping.
 */
using System.Net;
using System.Net.Http;
using System.Text.Json;

namespace LanreRen.Core.Desktop;

public static class HostReadinessProbe
{
    private static readonly SocketsHttpHandler SharedHandler = new()
    {
        PooledConnectionLifetime = TimeSpan.FromMinutes(5),
        MaxConnectionsPerServer = 8,
        AutomaticDecompression = DecompressionMethods.None,
        ConnectTimeout = TimeSpan.FromSeconds(2),
    };

    /// <summary>
    /// With disposeHandler false, clients from CreateClient can keep using the shared handler. The
    /// 3-second Timeout bounds every request alongside any per-call token.
    /// </summary>
    private static readonly HttpClient SharedClient = new(SharedHandler, disposeHandler: false)
    {
        Timeout = TimeSpan.FromSeconds(3),
        DefaultRequestVersion = HttpVersion.Version11,
        DefaultVersionPolicy = HttpVersionPolicy.RequestVersionOrLower,
    };

    /// <summary>Keep-Alive client for wait loops (timeout set per request via CTS).</summary>
    public static HttpClient Shared => SharedClient;

    public static HttpClient CreateClient(int timeoutSeconds = 3)
    {
        return new HttpClient(SharedHandler, disposeHandler: false)
        {
            Timeout = TimeSpan.FromSeconds(timeoutSeconds),
        };
    }

    public static bool IsHealthLive(string healthUrl)
    {
        try
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(2));
            // Blocks the calling thread on the async request; the 2-second token and the catch
            // turn slow, refused or failed calls into false.
            using var response = SharedClient.GetAsync(healthUrl, cts.Token).GetAwaiter().GetResult();
            return response.IsSuccessStatusCode;
        }
        catch
        {
            return false;
        }
    }

    public static async Task<bool> IsHealthLiveAsync(string healthUrl, CancellationToken cancellationToken = default)
    {
        try
        {
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // The caller's token and the 2-second limit are linked, so either one cancels the
            // request.
            linked.CancelAfter(TimeSpan.FromSeconds(2));
            using var response = await SharedClient.GetAsync(healthUrl, linked.Token);
            return response.IsSuccessStatusCode;
        }
        catch
        {
            return false;
        }
    }

    public static bool IsReady(HostEndpoint endpoint)
    {
        try
        {
            // One 3-second token covers both requests, so a slow health reply leaves less time for
            // the ready call.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(3));
            using var health = SharedClient.GetAsync(endpoint.HealthUrl, cts.Token).GetAwaiter().GetResult();
            if (!health.IsSuccessStatusCode)
                return false;

            using var ready = SharedClient.GetAsync(endpoint.ReadyUrl, cts.Token).GetAwaiter().GetResult();
            return ready.IsSuccessStatusCode;
        }
        catch
        {
            return false;
        }
    }

    public static async Task<bool> IsReadyAsync(HostEndpoint endpoint, CancellationToken cancellationToken = default)
    {
        try
        {
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            linked.CancelAfter(TimeSpan.FromSeconds(3));

            using var health = await SharedClient.GetAsync(endpoint.HealthUrl, linked.Token);
            if (!health.IsSuccessStatusCode)
                return false;

            using var ready = await SharedClient.GetAsync(endpoint.ReadyUrl, linked.Token);
            return ready.IsSuccessStatusCode;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Polls health/ready until the host is ready, the timeout passes or the caller aborts.
    /// </summary>
    public static bool WaitUntilReady(
        HostEndpoint endpoint,
        TimeSpan timeout,
        Func<bool>? shouldAbort = null,
        Action<string>? status = null)
    {
        var deadline = DateTime.UtcNow + timeout;
        // For the first 20 seconds the loop sleeps for shorter times, so a host that starts
        // quickly is noticed sooner.
        var graceUntil = DateTime.UtcNow.AddSeconds(20);
        var showedListeningStatus = false;
        var showedApi = false;
        while (DateTime.UtcNow < deadline)
        {
            if (shouldAbort is not null && shouldAbort())
                return false;

            // A pass can make up to three requests: health and ready inside IsReady, then health
            // again to choose the status message.
            if (IsReady(endpoint))
                return true;

            if (IsHealthLive(endpoint.HealthUrl))
            {
                // Each message is sent at most once, but both can appear if the API starts
                // answering partway through the wait.
                if (!showedApi)
                {
                    showedApi = true;
                    status?.Invoke("الـ API يستمع — جاري تهيئة قاعدة البيانات...");
                }
            }
            else if (!showedListeningStatus)
            {
                showedListeningStatus = true;
                status?.Invoke("انتظار تشغيل LanreRen.Host...");
            }

            // Sleeps 80 ms while nothing answers and 120 ms once the API has responded. After the
            // grace window it sleeps 280 ms whatever the state.
            Thread.Sleep(DateTime.UtcNow < graceUntil ? (showedApi ? 120 : 80) : 280);
        }

        // One last check is made after the deadline; with a zero timeout the loop is skipped and
        // this is the only probe.
        return IsReady(endpoint);
    }

    /// <summary>
    /// Diagnostic probe: fetch /v1/health/ready JSON even when HTTP 503.
    /// </summary>
    public static async Task<HostReadinessDiagnostic?> FetchReadinessAsync(
        HostEndpoint endpoint,
        CancellationToken cancellationToken = default)
    {
        try
        {
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            linked.CancelAfter(TimeSpan.FromSeconds(4));

            using var response = await SharedClient.GetAsync(endpoint.ReadyUrl, linked.Token);
            // The body is read whatever the status code, because a 503 reply still carries the
            // JSON report.
            var json = await response.Content.ReadAsStringAsync(linked.Token);
            using var doc = JsonDocument.Parse(json);

            var root = doc.RootElement;
            var status = root.TryGetProperty("status", out var sEl) ? sEl.GetString() ?? "" : "";
            // Ready needs both a success code and status "ready"; either one alone is not enough.
            var ready = response.IsSuccessStatusCode
                        && string.Equals(status, "ready", StringComparison.OrdinalIgnoreCase);

            string? phase = null;
            var failed = false;
            string? error = null;
            if (string.Equals(status, "bootstrap_failed", StringComparison.OrdinalIgnoreCase))
                failed = true;

            if (root.TryGetProperty("bootstrap", out var b))
            {
                if (b.TryGetProperty("phase", out var phEl)) phase = phEl.GetString();
                // Failure is sticky: a bootstrap_failed status stays failed even when
                // bootstrap.failed is false.
                if (b.TryGetProperty("failed", out var fEl)) failed = failed || fEl.GetBoolean();
                if (b.TryGetProperty("error", out var erEl)) error = erEl.GetString();
            }

            // Missing database, schema or bootstrap.complete entries count as false, while a
            // missing license section counts as allowed.
            var dbOk = root.TryGetProperty("database", out var db)
                       && db.TryGetProperty("ok", out var dbOkEl) && dbOkEl.GetBoolean();

            var schemaReady = root.TryGetProperty("schema", out var sc)
                              && sc.TryGetProperty("ready", out var scr) && scr.GetBoolean();

            var bootstrapComplete = root.TryGetProperty("bootstrap", out var bs)
                                    && bs.TryGetProperty("complete", out var bsc) && bsc.GetBoolean();

            var licenseOk = true;
            string? licWarn = null;
            if (root.TryGetProperty("license", out var lic))
            {
                if (lic.TryGetProperty("allowed", out var al)) licenseOk = al.GetBoolean();
                if (lic.TryGetProperty("warning", out var lw)) licWarn = lw.GetString();
            }

            // BootstrapPhase receives phase, which is null when the bootstrap section or its phase
            // entry is absent.
            return new HostReadinessDiagnostic(
                Ready: ready,
                Status: status,
                BootstrapPhase: phase!,
                BootstrapFailed: failed,
                BootstrapError: error,
                DatabaseOk: dbOk,
                LicenseAllowed: licenseOk,
                LicenseWarning: licWarn,
                SchemaReady: schemaReady,
                BootstrapComplete: bootstrapComplete);
        }
        catch
        {
            // Network errors, timeouts, non-JSON bodies and JSON values of the wrong kind, where
            // GetBoolean or GetString throws, all end here as null.
            return null;
        }
    }
}
