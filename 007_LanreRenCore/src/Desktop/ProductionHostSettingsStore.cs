/*
 * Reads and writes the production host's JSON settings file under the content root, covering the
 * SQL Anywhere database section, connection strings and hosting options. Load turns the file into
 * a settings object for display, blanking the password and reporting only whether one is set. Save
 * validates the incoming settings, fills defaults, merges them into the existing JSON so unrelated
 * keys survive, writes the file and reloads it. Because Load never returns the password, a blank
 * password passed to Save keeps the stored one. EnsureHostingDefaults adds missing hosting keys to
 * an existing file.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace LanreRen.Core.Desktop;

public static class ProductionHostSettingsStore
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = null,
    };

    public static string SettingsPath(string contentRoot) =>
        Path.Combine(contentRoot, "appsettings.Production.json");

    public static ProductionHostSettings Load(string contentRoot)
    {
        var path = SettingsPath(contentRoot);
        // Starting values come from the settings type's own defaults; each key found below
        // overrides them, and a missing or unusable key leaves them in place.
        var result = new ProductionHostSettings
        {
            FilePath = path,
            FileExists = File.Exists(path),
            NoteAr = "بعد الحفظ قد يلزم إعادة تشغيل خادم API لتطبيق ListenUrl / مسار القاعدة.",
        };

        if (!result.FileExists)
        {
            // Without a file, the database path comes from the ERP resolver, so the caller still
            // sees a suggested database path.
            result.SqlAnywhereFile = Data.SqlAnywhereRules.ResolveErpDatabaseFile(contentRoot);
            return result;
        }

        try
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(path));
            var root = doc.RootElement;

            if (root.TryGetProperty("Database", out var db) && db.ValueKind == JsonValueKind.Object)
            {
                result.Provider = ReadString(db, "Provider") ?? result.Provider;
                result.SqlAnywhereFile = ReadString(db, "SqlAnywhereFile") ?? result.SqlAnywhereFile;
                result.SqlAnywhereEngine = ReadString(db, "SqlAnywhereEngine") ?? result.SqlAnywhereEngine;
                result.SqlAnywhereMode = ReadString(db, "SqlAnywhereMode") ?? result.SqlAnywhereMode;
                result.SqlAnywhereServerHost = ReadString(db, "SqlAnywhereServerHost") ?? result.SqlAnywhereServerHost;
                result.SqlAnywhereUser = ReadString(db, "SqlAnywhereUser") ?? result.SqlAnywhereUser;
                // The password itself is never returned: the result only records whether a
                // non-blank one is stored, and Save treats a blank incoming password as keeping
                // the stored one.
                var pwd = ReadString(db, "SqlAnywherePassword");
                result.PasswordConfigured = !string.IsNullOrWhiteSpace(pwd);
                result.SqlAnywherePassword = "";
                // Save writes the port as a string, so both string and number forms are accepted.
                // "2638" or 2638 gives 2638, while "abc" or a number outside int range keeps the
                // previous value.
                if (db.TryGetProperty("SqlAnywherePort", out var portEl))
                    result.SqlAnywherePort = portEl.ValueKind == JsonValueKind.String
                        ? (int.TryParse(portEl.GetString(), out var p) ? p : result.SqlAnywherePort)
                        : portEl.ValueKind == JsonValueKind.Number
                            ? (portEl.TryGetInt32(out var n) ? n : result.SqlAnywherePort)
                            : result.SqlAnywherePort;
                // Any string other than "false" counts as true, so "no" gives true; Save writes
                // "true" or "false" as strings.
                if (db.TryGetProperty("SqlAnywhereUtf8", out var utf8El))
                    result.SqlAnywhereUtf8 = utf8El.ValueKind switch
                    {
                        JsonValueKind.True => true,
                        JsonValueKind.False => false,
                        JsonValueKind.String => !string.Equals(utf8El.GetString(), "false", StringComparison.OrdinalIgnoreCase),
                        _ => result.SqlAnywhereUtf8,
                    };
            }

            if (root.TryGetProperty("Hosting", out var hosting) && hosting.ValueKind == JsonValueKind.Object)
            {
                result.ListenUrl = ReadString(hosting, "ListenUrl") ?? result.ListenUrl;
                // Unlike the UTF-8 flag, a string here is true only when it equals "true", so
                // "yes" gives false.
                if (hosting.TryGetProperty("AllowLanClients", out var lanEl))
                    result.AllowLanClients = lanEl.ValueKind switch
                    {
                        JsonValueKind.True => true,
                        JsonValueKind.False => false,
                        JsonValueKind.String => string.Equals(lanEl.GetString(), "true", StringComparison.OrdinalIgnoreCase),
                        _ => result.AllowLanClients,
                    };
            }
        }
        catch (Exception ex)
        {
            // A read or parse failure still returns whatever values were read before the error,
            // with the note replaced by the exception message, so the caller can show both.
            return new ProductionHostSettings
            {
                FilePath = path,
                FileExists = true,
                Provider = result.Provider,
                SqlAnywhereFile = result.SqlAnywhereFile,
                SqlAnywhereEngine = result.SqlAnywhereEngine,
                SqlAnywhereMode = result.SqlAnywhereMode,
                SqlAnywhereServerHost = result.SqlAnywhereServerHost,
                SqlAnywherePort = result.SqlAnywherePort,
                SqlAnywhereUtf8 = result.SqlAnywhereUtf8,
                SqlAnywhereUser = result.SqlAnywhereUser,
                PasswordConfigured = result.PasswordConfigured,
                ListenUrl = result.ListenUrl,
                AllowLanClients = result.AllowLanClients,
                NoteAr = "تعذر قراءة الملف: " + ex.Message,
            };
        }

        return result;
    }

    public static ProductionHostSettings Save(string contentRoot, ProductionHostSettings incoming)
    {
        ArgumentNullException.ThrowIfNull(incoming);

        var path = SettingsPath(contentRoot);
        var dir = Path.GetDirectoryName(path)!;
        Directory.CreateDirectory(dir);

        Validate(incoming);

        JsonObject rootObj;
        string? existingPassword = null;
        if (File.Exists(path))
        {
            // Existing content is parsed and edited in place, so keys this method does not write
            // are kept. A root that is not a JSON object is replaced by an empty one, and
            // malformed JSON throws.
            rootObj = (JsonNode.Parse(File.ReadAllText(path)) as JsonObject) ?? new JsonObject();
            existingPassword = rootObj["Database"]?["SqlAnywherePassword"]?.GetValue<string?>();
        }
        else
        {
            rootObj = new JsonObject();
        }

        // A non-blank incoming password wins, trimmed; otherwise the stored password is kept, and
        // a built-in default applies only when neither exists.
        var password = !string.IsNullOrWhiteSpace(incoming.SqlAnywherePassword)
            ? incoming.SqlAnywherePassword.Trim()
            : (existingPassword ?? "sql123");
        var user = string.IsNullOrWhiteSpace(incoming.SqlAnywhereUser) ? "dba" : incoming.SqlAnywhereUser.Trim();
        // The database path is stored as an absolute path, so a relative input is resolved against
        // the process's current directory, not the content root.
        var dbFile = Path.GetFullPath(incoming.SqlAnywhereFile.Trim());
        var engine = string.IsNullOrWhiteSpace(incoming.SqlAnywhereEngine) ? "lanreren" : incoming.SqlAnywhereEngine.Trim();
        var mode = NormalizeMode(incoming.SqlAnywhereMode);
        var port = incoming.SqlAnywherePort > 0 ? incoming.SqlAnywherePort : 2638;
        var serverHost = string.IsNullOrWhiteSpace(incoming.SqlAnywhereServerHost)
            ? "127.0.0.1"
            : incoming.SqlAnywhereServerHost.Trim();
        var listenInput = string.IsNullOrWhiteSpace(incoming.ListenUrl) ? "http://0.0.0.0:5080" : incoming.ListenUrl.Trim();
        // One ODBC connection string is built from the same normalized values that go into the
        // Database section, so the two stay consistent; only mode NetworkServer selects the
        // network deployment.
        var connectionString = Data.SqlAnywhereRules.OdbcConnection(new Data.SqlAnywhereDeployment
        {
            Mode = string.Equals(mode, "NetworkServer", StringComparison.OrdinalIgnoreCase)
                ? Data.SqlAnywhereDeploymentMode.NetworkServer
                : Data.SqlAnywhereDeploymentMode.Personal,
            EngineName = engine,
            DatabaseFile = dbFile,
            ServerHost = serverHost,
            Port = port,
            Utf8 = incoming.SqlAnywhereUtf8,
        }, user, password);

        var db = rootObj["Database"] as JsonObject ?? new JsonObject();
        db["Provider"] = string.IsNullOrWhiteSpace(incoming.Provider) ? "SqlAnywhere" : incoming.Provider.Trim();
        db["SqlAnywhereFile"] = dbFile;
        db["SqlAnywhereEngine"] = engine;
        db["SqlAnywhereMode"] = mode;
        db["SqlAnywhereServerHost"] = serverHost;
        db["SqlAnywherePort"] = port.ToString();
        db["SqlAnywhereUtf8"] = incoming.SqlAnywhereUtf8 ? "true" : "false";
        db["SqlAnywhereUser"] = user;
        db["SqlAnywherePassword"] = password;
        rootObj["Database"] = db;

        var connections = rootObj["ConnectionStrings"] as JsonObject ?? new JsonObject();
        connections["Default"] = connectionString;
        connections["SqlAnywhere"] = connectionString;
        rootObj["ConnectionStrings"] = connections;

        var hosting = rootObj["Hosting"] as JsonObject ?? new JsonObject();
        hosting["ListenUrl"] = listenInput;
        hosting["AllowLanClients"] = incoming.AllowLanClients;
        rootObj["Hosting"] = hosting;

        if (rootObj["AllowedHosts"] is null)
            rootObj["AllowedHosts"] = "*";

        // Content is written to a temporary file first and then copied over the target, so a
        // failure while writing leaves the previous settings file intact. Failing to remove the
        // temporary file does not affect the result.
        var tmp = path + ".tmp";
        File.WriteAllText(tmp, rootObj.ToJsonString(JsonOptions));
        File.Copy(tmp, path, overwrite: true);
        try { File.Delete(tmp); } catch { /* best-effort */ }

        // Reloading returns what actually reached the disk, with the password blanked as in Load.
        return Load(contentRoot);
    }

    /// <summary>
    /// Only missing keys are added: LAN clients allowed, listening on all interfaces at port 5080,
    /// and any host. The file is rewritten only when something changed, and a missing file or a
    /// non-object root does nothing.
    /// </summary>
    public static void EnsureHostingDefaults(string contentRoot)
    {
        var path = SettingsPath(contentRoot);
        if (!File.Exists(path))
            return;

        var rootObj = JsonNode.Parse(File.ReadAllText(path)) as JsonObject;
        if (rootObj is null)
            return;
        var hosting = rootObj["Hosting"] as JsonObject ?? new JsonObject();
        var changed = false;
        if (hosting["AllowLanClients"] is null)
        {
            hosting["AllowLanClients"] = true;
            changed = true;
        }

        if (hosting["ListenUrl"] is null)
        {
            hosting["ListenUrl"] = "http://0.0.0.0:5080";
            changed = true;
        }

        if (rootObj["Hosting"] is null)
        {
            rootObj["Hosting"] = hosting;
            changed = true;
        }

        if (rootObj["AllowedHosts"] is null)
        {
            rootObj["AllowedHosts"] = "*";
            changed = true;
        }

        if (!changed)
            return;

        // Written directly, rather than through a temporary file as Save does.
        File.WriteAllText(path, rootObj.ToJsonString(JsonOptions));
    }

    /// <summary>
    /// Throws InvalidOperationException with a user-facing message on the first failing rule: a
    /// blank or implausible database file, a port outside 1 to 65535, or a non-blank listen URL
    /// without an http or https scheme. A blank listen URL passes, and Save fills in a default for
    /// it.
    /// </summary>
    private static void Validate(ProductionHostSettings incoming)
    {
        if (string.IsNullOrWhiteSpace(incoming.SqlAnywhereFile))
            throw new InvalidOperationException("مسار ملف القاعدة غير صالح (يلزم ملف .db).");

        if (!Data.SqlAnywhereRules.IsPlausibleErpDatabaseFile(incoming.SqlAnywhereFile))
            throw new InvalidOperationException("مسار ملف القاعدة غير صالح (يلزم ملف .db).");

        if (incoming.SqlAnywherePort is < 1 or > 65535)
            throw new InvalidOperationException("منفذ SQL Anywhere غير صالح.");
        if (!string.IsNullOrWhiteSpace(incoming.ListenUrl))
        {
            var url = incoming.ListenUrl.Trim();
            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("ListenUrl يجب أن يكون مثل http://0.0.0.0:5080");
            }
        }
    }

    /// <summary>
    /// Null, blank or any value other than NetworkServer (in any case) becomes Personal.
    /// </summary>
    private static string NormalizeMode(string mode) =>
        string.Equals(mode, "NetworkServer", StringComparison.OrdinalIgnoreCase)
            ? "NetworkServer"
            : "Personal";

    /// <summary>
    /// Strings are trimmed, numbers keep their raw text, and booleans become "true" or "false". A
    /// missing key, JSON null, object or array gives null, so callers keep their defaults through
    /// ??.
    /// </summary>
    private static string? ReadString(JsonElement parent, string name)
    {
        if (!parent.TryGetProperty(name, out var el))
            return null;
        return el.ValueKind switch
        {
            JsonValueKind.String => el.GetString()?.Trim(),
            JsonValueKind.Number => el.ToString(),
            JsonValueKind.True => "true",
            JsonValueKind.False => "false",
            _ => null,
        };
    }
}
