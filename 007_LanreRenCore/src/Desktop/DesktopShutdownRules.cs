namespace LanreRen.Core.Desktop;

/// <summary>
/// السلوك عند إغلاق نافذة سطح المكتب:
/// — تبقى TELRINIA-DbServer/TELRINIA-ApiServer قيد التشغيل عند إغلاق النافذة.
/// </summary>
public static class DesktopShutdownRules
{
    /// <summary>
    /// contentRoot is ignored; the result is always false, so nothing is stopped on exit.
    /// </summary>
    public static bool StopLocalApiAndDatabaseOnDesktopExit(string contentRoot)
    {
        _ = contentRoot;
        return false;
    }
}
