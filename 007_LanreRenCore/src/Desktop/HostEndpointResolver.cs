/*
 * Picks a free TCP port for the local host and remembers it in the install's writable data folder.
 * Resolve walks a lazy candidate list from BuildCandidatePorts, probes each port with
 * IsTcpPortAvailable, and saves the first free one through TrySave. TryLoadSaved can then offer
 * that port early on the next run. StatePath is the shared gate: with no content root, nothing is
 * read or written.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;

namespace LanreRen.Core.Desktop;

/// <summary>
/// يختار منفذ الـ Host في وقت التشغيل (fallback إذا المنفذ المحجوز مستخدم).
/// يحفظ الاختيار في host-endpoint.json ضمن مجلد البيانات القابل للكتابة.
/// </summary>
public static class HostEndpointResolver
{
    public const int PreferredPort = 5080;

    /// <summary>بداية نطاق المسح (5080–5172).</summary>
    public const int ScanFirst = 5080;

    public const int ScanLast = 5172;

    public const string StateFileName = "host-endpoint.json";

    /// <summary>
    /// A port counts as free when an exclusive IPv4 socket can bind it on all interfaces; a
    /// SocketException means something already holds it. Port 0 and anything above 65535 return
    /// false before a socket is created.
    /// </summary>
    public static bool IsTcpPortAvailable(int port)
    {
        if (port is < 1 or > 65535) return false;

        Socket? socket = null;
        try
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.ExclusiveAddressUse = true;
            socket.Bind(new IPEndPoint(IPAddress.Any, port));
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
        finally
        {
            // The socket is released on every path, so the probe never keeps the port bound; the
            // answer only describes that moment.
            try { socket?.Close(); } catch { }
            socket?.Dispose();
        }
    }

    /// <summary>
    /// يجرّب المنفذ المفضّل ثم المحفوظ ثم النطاق 5080–5172 ثم الاحتياطي 5000.
    /// </summary>
    public static HostEndpoint Resolve(string? contentRoot = null, int? preferredPort = null)
    {
        // The caller's port is tried first even if IsAllowedHostPort would reject it. If no
        // candidate binds, the loop ends and the exception below is thrown.
        foreach (var port in BuildCandidatePorts(preferredPort ?? PreferredPort, contentRoot))
        {
            if (!IsTcpPortAvailable(port)) continue;

            HostEndpoint endpoint = HostEndpoint.ForPort(port);
            TrySave(contentRoot, endpoint);
            return endpoint;
        }

        throw new InvalidOperationException(
            $"تعذر إيجاد منفذ TCP متاح لخدمة TELRINIA بين {PreferredPort} و{ScanLast}. " +
            "أغلق البرامج التي تستخدم هذه المنافذ (IIS / AirPlay / عمليات قديمة) ثم أعد المحاولة.");
    }

    /// <summary>آخر منفذ اختير على هذا الجهاز. لا يتجاوز 5080–5172 أو 5000.</summary>
    public static HostEndpoint? TryLoadSaved(string? contentRoot)
    {
        var path = StatePath(contentRoot);
        // A blank root, a missing file, unparsable JSON, a non-integer or absent "port", or a
        // disallowed port all give null, so a stale file just falls back to scanning.
        if (path is null || !File.Exists(path)) return null;

        try
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(path));
            if (doc.RootElement.TryGetProperty("port", out var portEl)
                && portEl.TryGetInt32(out var port)
                && IsAllowedHostPort(port))
            {
                return HostEndpoint.ForPort(port);
            }
        }
        catch
        {
            // ignore corrupt state
        }

        return null;
    }

    public static void TrySave(string? contentRoot, HostEndpoint endpoint)
    {
        var path = StatePath(contentRoot);
        if (path is null) return;

        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // Only "port" is read back; baseUrl and selectedAt are written for inspection.
            // Failures are swallowed, so resolving never fails because the file could not be
            // written.
            var payload = JsonSerializer.Serialize(new
            {
                port = endpoint.Port,
                baseUrl = endpoint.ListenUrl,
                selectedAt = DateTimeOffset.UtcNow,
            });
            File.WriteAllText(path, payload);
        }
        catch
        {
            // best effort
        }
    }

    /// <summary>
    /// The list is lazy, so the saved file is read only if the preferred port was busy. The seen
    /// set drops repeats: with preferred 5080 and saved 5090 the order is 5080, 5090, 5081…5089,
    /// 5091…5172 (minus dev ports), then 5000.
    /// </summary>
    private static IEnumerable<int> BuildCandidatePorts(int preferred, string? contentRoot)
    {
        var seen = new HashSet<int>();

        foreach (var port in Yield(preferred))
            yield return port;

        var sticky = TryLoadSaved(contentRoot);
        if (sticky is not null)
        {
            foreach (var port in Yield(sticky.Port))
                yield return port;
        }

        // 1) Active window 5080–5172.
        for (var port = ScanFirst; port <= ScanLast; port++)
        {
            if (!IsAllowedHostPort(port)) continue;
            foreach (var candidate in Yield(port))
                yield return candidate;
        }

        // 2) Backup (5000) for controlled recovery only.
        foreach (var port in Yield(5000))
            yield return port;

        IEnumerable<int> Yield(int port)
        {
            if (seen.Add(port)) yield return port;
        }
    }

    private static string? StatePath(string? contentRoot)
    {
        if (string.IsNullOrWhiteSpace(contentRoot)) return null;
        return Path.Combine(DesktopWritablePaths.WritableInstallDataRoot(contentRoot), StateFileName);
    }

    /// <summary>
    /// Allowed means 5000, or a port in 5080–5172 that is not in
    /// WindowsInstallRules.DevFrontendPorts.
    /// </summary>
    public static bool IsAllowedHostPort(int port)
    {
        if (port == 5000) return true;
        if (port < ScanFirst || port > ScanLast) return false;
        return !WindowsInstallRules.DevFrontendPorts.Contains(port);
    }
}
