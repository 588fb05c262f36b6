/*
 * Describes where the host listens, on all interfaces, and how the desktop reaches it: launch,
 * health and readiness all use loopback on the same port.
 */
namespace LanreRen.Core.Desktop;

public sealed record HostEndpoint(int Port, string ListenUrl, string LaunchUrl, string HealthUrl)
{
    public string ApiBaseUrl => $"http://127.0.0.1:{Port}";

    public string ReadyUrl => ApiBaseUrl + "/v1/health/ready";

    public static HostEndpoint ForPort(int port)
    {
        // Ports outside 1 to 65535 throw ArgumentOutOfRangeException.
        if (port is < 1 or > 65535)
            throw new ArgumentOutOfRangeException(nameof(port));

        return new HostEndpoint(
            port,
            $"http://0.0.0.0:{port}",
            $"http://127.0.0.1:{port}/",
            $"http://127.0.0.1:{port}/v1/health");
    }
}
