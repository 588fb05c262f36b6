using System.IO;
using System.Text.Json;

namespace LanreRen.Core.Data;

/// <summary>
/// Runtime parameters copied from the effective ERP configuration. The default
/// representation is a local file database, but the two network modes are first
/// class so a LAN updater can operate against the shared file server or client.
/// </summary>
public sealed record SqlAnywhereDeployment
{
    /// <summary>How the updater reaches a file database.</summary>
    public SqlAnywhereDeploymentMode Mode { get; init; }

    public string EngineName { get; init; } = "lanreren";
    public string? DatabaseFile { get; init; }

    /// <summary>Server host for <see cref="SqlAnywhereDeploymentMode.NetworkClient"/>.</summary>
    public string ServerHost { get; init; } = "127.0.0.1";

    /// <summary>Server port (SQL Anywhere default TCP port 2638).</summary>
    public int Port { get; init; } = 2638;

    public bool Utf8 { get; init; } = true;

    /// <summary>Reads the SqlAnywhere* settings from appsettings.Production.json.</summary>
    public static SqlAnywhereDeployment Load(string contentRoot, string? engineOverride = null)
    {
        // DatabaseFile is resolved before the config is read, so every return path carries it.
        var settings = new SqlAnywhereDeployment
        {
            DatabaseFile = SqlAnywhereRules.ResolveErpDatabaseFile(contentRoot)
        };
        var path = Path.Combine(contentRoot, "appsettings.Production.json");
        if (!File.Exists(path))
        {
            // engineOverride beats both the default and the config value. Mode keeps the enum's
            // default value here.
            return settings with { EngineName = engineOverride ?? settings.EngineName };
        }

        // A read or parse failure leaves settings as first built: the resolved DatabaseFile plus
        // the property defaults.
        try
        {
            using var document = JsonDocument.Parse(File.ReadAllText(path));
            if (!document.RootElement.TryGetProperty("Database", out var database))
            {
                return settings with { EngineName = engineOverride ?? settings.EngineName };
            }

            // A missing or unrecognised mode parses to Personal.
            var mode = ParseMode(ReadString(database, "SqlAnywhereMode"));
            settings = settings with
            {
                Mode = mode,
                EngineName = engineOverride ?? ReadString(database, "SqlAnywhereEngine") ?? settings.EngineName,
                DatabaseFile = ReadString(database, "SqlAnywhereFile") ?? settings.DatabaseFile,
                ServerHost = ReadString(database, "SqlAnywhereServerHost") ?? settings.ServerHost,
                Port = ReadInt(database, "SqlAnywherePort", settings.Port),
                Utf8 = ReadBool(database, "SqlAnywhereUtf8", settings.Utf8)
            };
        }
        catch
        {
            // Startup falls back to the conservative personal-file ERP defaults.
        }

        return settings;
    }

    public static SqlAnywhereDeploymentMode ParseMode(string? value)
    {
        // Input is trimmed and lower-cased invariantly, so " Network-Server " maps to
        // NetworkServer. Null maps to Personal.
        return (value ?? "").Trim().ToLowerInvariant() switch
        {
            "networkserver" or "network-server" or "server" or "dbsrv17" =>
                SqlAnywhereDeploymentMode.NetworkServer,
            "networkclient" or "network-client" or "client" =>
                SqlAnywhereDeploymentMode.NetworkClient,
            _ => SqlAnywhereDeploymentMode.Personal
        };
    }

    private static string? ReadString(JsonElement parent, string name) =>
        parent.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;

    private static int ReadInt(JsonElement parent, string name, int fallback) =>
        !parent.TryGetProperty(name, out var value) ? fallback : value.ValueKind switch
        {
            JsonValueKind.Number when value.TryGetInt32(out var result) => result,
            // The setup and ProductionHostSettingsStore write the port as a string ("2638").
            JsonValueKind.String when int.TryParse(value.GetString(), out var result) => result,
            _ => fallback
        };

    private static bool ReadBool(JsonElement parent, string name, bool fallback)
    {
        if (!parent.TryGetProperty(name, out var value))
        {
            return fallback;
        }

        return value.ValueKind switch
        {
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.String when bool.TryParse(value.GetString(), out var result) => result,
            _ => fallback
        };
    }
}
