/*
 * Finds, installs and archives activity plugins stored as folders named activity.* that each hold
 * a manifest.json. ResolvePluginRoots supplies the candidate parent folders, in order. Discover
 * reads every manifest under those roots, and Find, ArchiveAndRemoveFromStore and InstallZip all
 * work through it. InstallZip unpacks a ZIP into a temporary folder and copies the manifest's
 * folder into a root. It then confirms the install by discovering the plugin again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace LanreRen.Core.Activity;

public static class ActivityPluginRuntime
{
    public const string PackageIdPrefix = "activity-plugin.";
    public const string Kind = "activity-plugin";

    /// <summary>
    /// Normalises the code before adding the prefix, so " Quiz " becomes "activity-plugin.quiz".
    /// </summary>
    public static string PackageId(string code) => PackageIdPrefix + code.Trim().ToLowerInvariant();

    /// <summary>
    /// Matches the prefix ignoring case and returns the rest trimmed and lowercased:
    /// "Activity-Plugin.Quiz" yields "quiz". A bare "activity-plugin." returns false with code set
    /// to "".
    /// </summary>
    public static bool TryParsePackageId(string packageId, out string code)
    {
        code = "";
        if (string.IsNullOrWhiteSpace(packageId)) return false;
        if (!packageId.StartsWith(PackageIdPrefix, StringComparison.OrdinalIgnoreCase)) return false;
        code = packageId[PackageIdPrefix.Length..].Trim().ToLowerInvariant();
        return code.Length > 0;
    }

    /// <summary>
    /// The order of the candidates sets which root wins for duplicate codes in Discover and which
    /// root InstallZip uses by default. The candidates are the base directory and the folders
    /// three, four and five levels above it, then the working directory and its parent.
    /// </summary>
    public static IReadOnlyList<string> ResolvePluginRoots()
    {
        var roots = new List<string>();
        void Add(string p)
        {
            if (string.IsNullOrWhiteSpace(p)) return;
            var full = Path.GetFullPath(p);
            // Only existing folders are kept, and full paths that differ only by case are added
            // once.
            if (Directory.Exists(full) && !roots.Contains(full, StringComparer.OrdinalIgnoreCase))
                roots.Add(full);
        }

        var baseDir = AppContext.BaseDirectory;
        Add(Path.Combine(baseDir, "plugins"));
        Add(Path.Combine(baseDir, "..", "..", "..", "plugins"));
        Add(Path.Combine(baseDir, "..", "..", "..", "..", "plugins"));
        Add(Path.Combine(baseDir, "..", "..", "..", "..", "..", "plugins"));
        var cwd = Directory.GetCurrentDirectory();
        Add(Path.Combine(cwd, "plugins"));
        Add(Path.Combine(cwd, "..", "plugins"));
        return roots;
    }

    private static readonly JsonSerializerOptions JsonOpts = new() { PropertyNameCaseInsensitive = true, PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

    /// <summary>
    /// PluginRoot holds the plugin's own activity.* folder, not the parent root it was found in.
    /// </summary>
    public sealed record PluginManifestDto(
        string Code,
        string ActId,
        string NameAr,
        string NameEn,
        string Version,
        int SchemaVersion,
        IReadOnlyList<string> Screens,
        IReadOnlyList<string> Desks,
        string PluginRoot);

    /// <summary>
    /// Roots are scanned in ResolvePluginRoots order, so for a repeated code only the first
    /// manifest found is kept. The result is sorted by code, ignoring case.
    /// </summary>
    public static IReadOnlyList<PluginManifestDto> Discover()
    {
        var list = new List<PluginManifestDto>();
        foreach (var root in ResolvePluginRoots())
        {
            foreach (var dir in Directory.EnumerateDirectories(root, "activity.*"))
            {
                var manifestPath = Path.Combine(dir, "manifest.json");
                if (!File.Exists(manifestPath)) continue;
                try
                {
                    var json = File.ReadAllText(manifestPath);
                    using var doc = JsonDocument.Parse(json);
                    // A missing or blank code skips the folder, because code is the key used by
                    // Find and by the package id.
                    var code = doc.RootElement.TryGetProperty("code", out var codeEl) ? codeEl.GetString() ?? "" : "";
                    if (string.IsNullOrWhiteSpace(code)) continue;
                    if (list.Any(x => x.Code.Equals(code, StringComparison.OrdinalIgnoreCase))) continue;
                    var screens = ReadStringArray(doc.RootElement, "screens");
                    var desks = ReadStringArray(doc.RootElement, "desks");
                    // Missing fields fall back to defaults. Names use the manifest's code, version
                    // becomes "0.1.0", and schemaVersion becomes 1 when it is absent or not an
                    // int32.
                    list.Add(new PluginManifestDto(
                        code.Trim().ToLowerInvariant(),
                        doc.RootElement.TryGetProperty("actId", out var actEl) ? actEl.GetString() ?? "" : "",
                        doc.RootElement.TryGetProperty("nameAr", out var arEl) ? arEl.GetString() ?? code : code,
                        doc.RootElement.TryGetProperty("nameEn", out var enEl) ? enEl.GetString() ?? code : code,
                        doc.RootElement.TryGetProperty("version", out var verEl) ? verEl.GetString() ?? "0.1.0" : "0.1.0",
                        doc.RootElement.TryGetProperty("schemaVersion", out var schEl) && schEl.TryGetInt32(out var sch) ? sch : 1,
                        screens,
                        desks,
                        dir));
                }
                catch
                {
                    // skip invalid plugin
                }
            }
        }
        return list.OrderBy(x => x.Code, StringComparer.OrdinalIgnoreCase).ToList();
    }

    public static PluginManifestDto? Find(string code) =>
        Discover().FirstOrDefault(x => x.Code.Equals(code, StringComparison.OrdinalIgnoreCase));

    /// <summary>يُؤرشف مجلد الإضافة في <c>plugins/_archive/...</c> ويزيلها من مسارات الاكتشاف.</summary>
    public static bool ArchiveAndRemoveFromStore(string code, out string? archivePath)
    {
        archivePath = null;
        code = (code ?? "").Trim().ToLowerInvariant();
        if (string.IsNullOrWhiteSpace(code)) return false;
        var plugin = Find(code);
        if (plugin is null) return false;
        var src = plugin.PluginRoot;
        if (!Directory.Exists(src)) return false;
        // _archive sits beside the activity.* folders, so Discover's activity.* pattern never
        // picks up archived plugins.
        var archiveRoot = Path.Combine(Path.GetDirectoryName(src) ?? Directory.GetCurrentDirectory(), "_archive");
        Directory.CreateDirectory(archiveRoot);
        var stamp = DateTime.UtcNow.ToString("yyyyMMddHHmmss");
        // The UTC timestamp keeps repeated archives of one code in separate folders. A clash
        // within the same second replaces the older folder.
        archivePath = Path.Combine(archiveRoot, $"activity.{code}-{stamp}");
        if (Directory.Exists(archivePath)) Directory.Delete(archivePath, true);
        Directory.Move(src, archivePath);
        return true;
    }

    /// <summary>يثبّت ملف ZIP يحتوي مجلد activity.* مع manifest.json.</summary>
    public static PluginManifestDto InstallZip(Stream zipStream, string? preferredRoot = null)
    {
        // preferredRoot is used only if it already exists. Otherwise the first discovered root is
        // used, or plugins under the working directory when no root exists.
        var roots = ResolvePluginRoots();
        var targetRoot = preferredRoot;
        if (string.IsNullOrWhiteSpace(targetRoot) || !Directory.Exists(targetRoot))
            targetRoot = roots.FirstOrDefault() ?? Path.Combine(Directory.GetCurrentDirectory(), "plugins");
        Directory.CreateDirectory(targetRoot);

        var tempDir = Path.Combine(Path.GetTempPath(), "telrinia-plugin-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(tempDir);
        try
        {
            // leaveOpen keeps the caller's stream usable after extraction, so the caller still
            // owns it.
            using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Read, leaveOpen: true))
                archive.ExtractToDirectory(tempDir, overwriteFiles: true);

            // The first manifest.json found at any depth decides which extracted folder is
            // installed. Other files outside that folder are not copied.
            var manifestPath = Directory.EnumerateFiles(tempDir, "manifest.json", SearchOption.AllDirectories).FirstOrDefault()
                ?? throw new InvalidOperationException("ZIP missing manifest.json");
            var src = Path.GetDirectoryName(manifestPath)!;
            using var doc = JsonDocument.Parse(File.ReadAllText(manifestPath));
            var code = doc.RootElement.TryGetProperty("code", out var c) ? c.GetString() : null;
            if (string.IsNullOrWhiteSpace(code))
                throw new InvalidOperationException("manifest.code required");
            code = code.Trim().ToLowerInvariant();
            var rootFull = Path.TrimEndingDirectorySeparator(Path.GetFullPath(targetRoot));
            var dest = Path.GetFullPath(Path.Combine(rootFull, $"activity.{code}"));
            // The code must resolve to a direct child of the root. For example, "a/b" gives
            // activity.a/b, whose parent is activity.a, so it throws.
            if (!string.Equals(Path.GetDirectoryName(dest), rootFull, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("manifest.code invalid");
            // An existing install of the same code is deleted first, so no files from the old
            // version remain.
            if (Directory.Exists(dest))
                Directory.Delete(dest, true);
            CopyDirectory(src, dest);
            // Re-discovery fails if targetRoot is not one of the discovery roots, even though the
            // files were copied.
            return Find(code) ?? throw new InvalidOperationException("Plugin not discoverable after install.");
        }
        finally
        {
            // Cleanup errors are ignored so that they cannot hide the result or exception of the
            // install.
            try { Directory.Delete(tempDir, true); } catch { /* ignore */ }
        }
    }

    private static IReadOnlyList<string> ReadStringArray(JsonElement root, string name)
    {
        // A missing property or a non-array value gives an empty list. Null entries and empty
        // strings are dropped.
        if (!root.TryGetProperty(name, out var arr) || arr.ValueKind != JsonValueKind.Array)
            return Array.Empty<string>();
        return arr.EnumerateArray().Select(x => x.GetString() ?? "").Where(x => x.Length > 0).ToList();
    }

    private static void CopyDirectory(string source, string dest)
    {
        Directory.CreateDirectory(dest);
        // Only files are copied, so empty subfolders are not recreated in dest.
        foreach (var file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
        {
            var rel = Path.GetRelativePath(source, file);
            var target = Path.Combine(dest, rel);
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target, overwrite: true);
        }
    }
}
