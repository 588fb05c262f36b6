/*
 * Classifies an HTML page as the built single-page app. The page must be non-blank, have no
 * dev-server entry markers and contain an element with id root. It must also carry a build marker,
 * an /assets/ path or login-card text. All matches ignore case.
 */
namespace LanreRen.Core.Desktop;

/// <summary>
/// Decide if HTTP document at API returns the packed React SPA (index.html) vs dev/API JSON.
/// </summary>
public static class HostSpaProbeRules
{
    public static bool LooksLikePackedSpa(string? html)
    {
        if (string.IsNullOrWhiteSpace(html)) return false;
        // Dev-server pages also contain a root element, so their markers are rejected first.
        if (html.Contains("/src/main.tsx", StringComparison.OrdinalIgnoreCase)) return false;
        if (html.Contains("@vite/client", StringComparison.OrdinalIgnoreCase)) return false;

        var hasRoot = html.Contains("id=\"root\"", StringComparison.OrdinalIgnoreCase)
                      || html.Contains("id='root'", StringComparison.OrdinalIgnoreCase);
        if (!hasRoot) return false;

        return html.Contains("telrinia-build", StringComparison.OrdinalIgnoreCase)
               || html.Contains("/assets/", StringComparison.OrdinalIgnoreCase)
               || html.Contains("login-card", StringComparison.OrdinalIgnoreCase);
    }
}
