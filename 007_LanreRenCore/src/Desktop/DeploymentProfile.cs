/*
 * Picks a deployment mode and layers the matching appsettings.{mode}.json onto the configuration.
 */
using Microsoft.Extensions.Configuration;

namespace LanreRen.Core.Desktop;

/// <summary>Topology profiles: Standalone, Server, Hybrid.</summary>
public static class DeploymentProfile
{
    public const string Standalone = "Standalone";
    public const string Server = "Server";
    public const string Hybrid = "Hybrid";

    /// <summary>
    /// The Deployment:Mode setting takes priority over the TELRINIA_DEPLOYMENT_MODE environment
    /// variable. Both are trimmed, and null means neither is set.
    /// </summary>
    public static string? ResolveMode(IConfiguration configuration)
    {
        var mode = configuration["Deployment:Mode"];
        if (!string.IsNullOrWhiteSpace(mode))
        {
            return mode.Trim();
        }

        var env = Environment.GetEnvironmentVariable("TELRINIA_DEPLOYMENT_MODE");
        return string.IsNullOrWhiteSpace(env) ? null : env.Trim();
    }

    public static void ApplyConfiguration(IConfigurationBuilder configuration, string contentRoot)
    {
        // Only the sources added so far are built, so call this after the base settings are
        // registered. Mode "Server" adds appsettings.Server.json under contentRoot, last, so its
        // keys override earlier ones. A missing file is skipped.
        var mode = ResolveMode(configuration.Build());
        if (string.IsNullOrWhiteSpace(mode))
        {
            return;
        }

        var path = Path.Combine(contentRoot, $"appsettings.{mode}.json");
        if (File.Exists(path))
        {
            configuration.AddJsonFile(path, optional: true, reloadOnChange: true);
        }
    }
}
