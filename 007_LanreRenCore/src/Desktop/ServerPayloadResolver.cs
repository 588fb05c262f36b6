/*
 * Locates the folder that holds LanreRen.Host.exe, either directly or in a payload subfolder.
 * Resolve first walks from the start folder up through each ancestor, then tries a lazy list of
 * fixed places: install folders, payload siblings, debug build outputs and folders under a
 * repository root. If nothing matches it returns the start folder, so callers check HasHost before
 * launching.
 */
using LanreRen.Core.Platform;

namespace LanreRen.Core.Desktop;

/// <summary>Finds LanreRen.Host.exe when TELRINIA.exe is not inside the Server payload folder.</summary>
public static class ServerPayloadResolver
{
    public static string Resolve(string? startPath = null)
    {
        // Without an explicit path, the search starts in the running executable's folder and falls
        // back to the app base directory.
        var start = startPath ?? Path.GetDirectoryName(Environment.ProcessPath) ?? AppContext.BaseDirectory;
        var tried = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        var queue = new Queue<string>();
        queue.Enqueue(Path.GetFullPath(start));
        // The queue holds at most one folder at a time, so this is a straight walk to the drive
        // root; for example, C:\a\b checks C:\a\b, then C:\a, then C:\.
        while (queue.Count > 0)
        {
            var dir = queue.Dequeue();
            // The case-insensitive set stops a folder from being checked twice.
            if (!tried.Add(dir))
                continue;
            if (TryGetPayloadRoot(dir, out var root))
                return root;
            var parent = Directory.GetParent(dir)?.FullName;
            if (!string.IsNullOrEmpty(parent))
                queue.Enqueue(parent);
        }

        foreach (var candidate in FixedCandidates(start))
        {
            if (TryGetPayloadRoot(candidate, out var root))
                return root;
        }

        return Path.GetFullPath(start);
    }

    public static bool HasHost(string contentRoot) =>
        File.Exists(Path.Combine(contentRoot, "LanreRen.Host.exe"));

    public static string HostMissingMessage(string contentRoot) =>
        "لم يُعثر على LanreRen.Host.exe في:"
        + Environment.NewLine
        + contentRoot
        + Environment.NewLine
        + Environment.NewLine
        + "ثبّت TELRINIA-Server-Setup أو شغّل من مجلد payload حيث يوجد LanreRen.Host.exe.";

    private static IEnumerable<string> FixedCandidates(string start)
    {
        yield return start;
        yield return WindowsInstallRules.DefaultServerInstallDirectory;
        yield return WindowsInstallRules.DefaultInstallDirectory;
        yield return Path.GetFullPath(Path.Combine(start, "payload"));
        yield return Path.GetFullPath(Path.Combine(start, "..", "payload"));

        yield return Path.GetFullPath(Path.Combine(start, "..", "..", "host", "bin", "Debug", "net8.0"));
        yield return Path.GetFullPath(Path.Combine(start, "..", "..", "..", "host", "bin", "Debug", "net8.0"));

        // At a repository root the dist payload folders are tried directly. Otherwise the walk
        // climbs to the nearest ancestor that looks like one and offers its debug host output and
        // server payload.
        if (ErpDocsPaths.LooksLikeRepoRoot(start))
        {
            yield return Path.Combine(start, "dist", "windows-server", "payload");
            yield return Path.Combine(start, "dist", "windows-installer", "payload");
        }
        else
        {
            var dir = start;
            while (!string.IsNullOrEmpty(dir))
            {
                if (ErpDocsPaths.LooksLikeRepoRoot(dir))
                {
                    yield return Path.Combine(dir, "backend", "host", "bin", "Debug", "net8.0");
                    yield return Path.Combine(dir, "dist", "windows-server", "payload");
                    break;
                }

                // GetParent returns null at the drive root, and the resulting empty string ends
                // the loop.
                dir = Directory.GetParent(dir)?.FullName ?? "";
            }
        }
    }

    /// <summary>
    /// Accepts either a folder holding LanreRen.Host.exe or one whose payload subfolder does; the
    /// first match wins.
    /// </summary>
    private static bool TryGetPayloadRoot(string? directory, out string payloadRoot)
    {
        payloadRoot = "";
        if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
            return false;

        if (File.Exists(Path.Combine(directory, "LanreRen.Host.exe")))
        {
            payloadRoot = directory;
            return true;
        }

        var nested = Path.Combine(directory, "payload");
        if (File.Exists(Path.Combine(nested, "LanreRen.Host.exe")))
        {
            payloadRoot = nested;
            return true;
        }

        return false;
    }

}
