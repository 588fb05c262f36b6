/*
 * Persists the machine's LAN install role as install-role.json under a content root and reads it
 * back. Save writes the role name plus its Arabic display name; TryLoad reads only Role and passes
 * it to LanInstallRoleRules.Parse. A missing file, invalid JSON or absent Role yields null, while
 * an unrecognised role string becomes Unified.
 */
using System.Text.Json;

namespace LanreRen.Core.Desktop;

public static class InstallRoleStore
{
    public static string FileName => "install-role.json";

    public static string PathFor(string contentRoot)
        => Path.Combine(contentRoot, FileName);

    public static void Save(string contentRoot, LanInstallRole role)
    {
        // Creates the folder first so the write does not fail on a fresh install.
        Directory.CreateDirectory(contentRoot);
        var doc = new InstallRoleDocument
        {
            Role = role.ToString(),
            DisplayName = LanInstallRoleRules.DisplayName(role)
        };

        File.WriteAllText(
            PathFor(contentRoot),
            JsonSerializer.Serialize(doc, new JsonSerializerOptions { WriteIndented = true }));
    }

    public static LanInstallRole? TryLoad(string contentRoot)
    {
        var path = PathFor(contentRoot);
        if (!File.Exists(path))
            return null;

        try
        {
            var doc = JsonSerializer.Deserialize<InstallRoleDocument>(File.ReadAllText(path));
            return doc?.Role is not null ? LanInstallRoleRules.Parse(doc.Role) : null;
        }
        catch
        {
            return null;
        }
    }

    private sealed class InstallRoleDocument
    {
        public string? Role { get; set; }
        public string? DisplayName { get; set; }
    }
}
