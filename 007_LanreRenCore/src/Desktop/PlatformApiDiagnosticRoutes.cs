/*
 * Lists the diagnostic and setup HTTP routes with their Arabic purposes and resolves a method and
 * path to one of them. TryResolve normalises the incoming path, so a missing leading slash,
 * trailing slashes and letter case do not affect matching.
 */
namespace LanreRen.Core.Desktop;

public sealed record PlatformApiRoute(
    string Method,
    string Path,
    string PurposeAr,
    bool RequiresAuth,
    bool Testable = false);

public static class PlatformApiDiagnosticRoutes
{
    /// <summary>
    /// Every entry requires no auth and is testable, and each method and path pair appears once, so
    /// the first match in TryResolve is the only match.
    /// </summary>
    public static IReadOnlyList<PlatformApiRoute> All { get; } =
    [
        new("GET", "/v1/health", "صحة عامة للـ Host", false, Testable: true),
        new("GET", "/v1/health/database", "اختبار اتصال قاعدة البيانات", false, Testable: true),
        new("GET", "/v1/health/ready", "جاهزية كاملة (قاعدة + مخطط + ترخيص)", false, Testable: true),
        new("GET", "/v1/platform/local-catalog/status", "حالة الذاكرة المحلية لأسماء الجداول", false, Testable: true),
        new("GET", "/v1/platform/local-catalog/tables", "قائمة أسماء الجداول الفعلية من القاعدة", false, Testable: true),
        new("GET", "/v1/platform/local-catalog/api-routes", "مسارات API (كل المسارات المسجّلة)", false, Testable: true),
        new("POST", "/v1/platform/local-catalog/refresh", "إعادة جرد الجداول من القاعدة إلى الذاكرة", false, Testable: true),
        new("POST", "/v1/platform/local-catalog/test", "SELECT 1 على القاعدة مباشرة", false, Testable: true),
        new("POST", "/v1/platform/local-catalog/route-test", "تنفيذ مسار تشخيصي مسموح", false, Testable: true),
        new("GET", "/v1/platform/host-settings", "قراءة إعدادات الإنتاج (Database/Hosting)", false, Testable: true),
        new("GET", "/v1/setup/login-hints", "تلميحات الدخول (تطوير/إعداد)", false, Testable: true)
    ];

    public static bool TryResolve(string method, string path, out PlatformApiRoute? route)
    {
        // Adds a leading slash when missing and strips trailing ones, so "v1/health/" becomes
        // "/v1/health"; a path of "/" trims to empty, which the next check restores to "/".
        var normalized = path.StartsWith('/') ? path.TrimEnd('/') : "/" + path.TrimEnd('/');
        if (normalized.Length == 0)
            normalized = "/";

        // Method and path both compare case-insensitively; route is null when nothing matches, and
        // the returned bool mirrors that.
        route = All.FirstOrDefault(r =>
            string.Equals(r.Method, method, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(r.Path.TrimEnd('/'), normalized, StringComparison.OrdinalIgnoreCase));

        return route != null;
    }
}
