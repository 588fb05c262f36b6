/*
 * Stores the client's API base URL in a small JSON file in the content root and builds the
 * health-check URL from it; both loading and saving pass the URL through the installer's
 * normalizer.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LanreRen.Core.Desktop;

public sealed class RemoteHostSettings
{
    public static string FileName => "clientsettings.json";
    public string ApiBaseUrl { get; set; } = "http://127.0.0.1:5080/";

    public string HealthUrl => $"{ApiBaseUrl.TrimEnd('/')}/v1/health";

    public static string PathFor(string contentRoot) => Path.Combine(contentRoot, FileName);

    /// <summary>
    /// Returns null rather than throwing for a missing file, unreadable or malformed JSON, or a
    /// blank URL.
    /// </summary>
    public static RemoteHostSettings? TryLoad(string contentRoot)
    {
        var path = PathFor(contentRoot);
        if (!File.Exists(path))
            return null;
        try
        {
            var json = File.ReadAllText(path);
            var settings = JsonSerializer.Deserialize<RemoteHostSettings>(json);
            if (settings is null || string.IsNullOrWhiteSpace(settings.ApiBaseUrl))
                return null;
            settings.ApiBaseUrl = WindowsInstallRules.NormalizeRemoteHostUrl(settings.ApiBaseUrl);
            return settings;
        }
        catch
        {
            return null;
        }
    }

    public static void Save(string contentRoot, string apiBaseUrl)
    {
        Directory.CreateDirectory(contentRoot);
        var settings = new RemoteHostSettings
        {
            ApiBaseUrl = WindowsInstallRules.NormalizeRemoteHostUrl(apiBaseUrl),
        };
        var path = PathFor(contentRoot);
        // Overwrites the whole file; the get-only HealthUrl is serialized too but ignored on load.
        File.WriteAllText(path, JsonSerializer.Serialize(settings, new JsonSerializerOptions { WriteIndented = true }));
    }
}
