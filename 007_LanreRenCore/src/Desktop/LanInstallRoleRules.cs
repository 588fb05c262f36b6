/*
 * Turns text or an executable's file name into a LanInstallRole and supplies an Arabic label and
 * launch hint per role; every method treats anything unmatched as Unified.
 */
namespace LanreRen.Core.Desktop;

public static class LanInstallRoleRules
{
    /// <summary>
    /// Same trimmed, case-insensitive matching as InstallOperationModeRules.Parse, but it also
    /// accepts "dbsrv" and "dbsrv17" as Server and has no update case.
    /// </summary>
    public static LanInstallRole Parse(string? value)
        => (value ?? "").Trim().ToLowerInvariant() switch
        {
            "server" or "lan-server" or "lanserver" or "dbsrv" or "dbsrv17" => LanInstallRole.Server,
            "client" or "remote" or "lan-client" or "lanclient" => LanInstallRole.Client,
            _ => LanInstallRole.Unified
        };

    /// <summary>
    /// Client is tested before Server, so a name containing both yields Client; for example
    /// "TELRINIA-Client" gives Client, "TELRINIA-DbServer" gives Server and "TELRINIA" gives
    /// Unified.
    /// </summary>
    public static LanInstallRole DetectFromExecutableName(string? fileNameWithoutExtension)
    {
        var name = fileNameWithoutExtension ?? "";
        if (name.Contains("Client", StringComparison.OrdinalIgnoreCase))
            return LanInstallRole.Client;
        if (name.Contains("Server", StringComparison.OrdinalIgnoreCase))
            return LanInstallRole.Server;
        return LanInstallRole.Unified;
    }

    public static string DisplayName(LanInstallRole role) => role switch
    {
        LanInstallRole.Server => "خادم الشبكة (قاعدة و API منفصلان)",
        LanInstallRole.Client => "عميل الشبكة (واجهة فقط)",
        _ => "تثبيت شامل (جهاز شخصي)"
    };

    public static string LauncherHint(LanInstallRole role) => role switch
    {
        LanInstallRole.Server =>
            "على الخادم: TELRINIA-DbServer.exe ثم TELRINIA-ApiServer.exe (أو START-DATABASE.bat ثم START-API.bat).",
        LanInstallRole.Client =>
            "على أجهزة الشبكة: TELRINIA-Client.exe — يتصل بـ API على السيرفر.",
        _ =>
            "على الجهاز الشخصي: TELRINIA.exe — يشغّل قاعدة البيانات والـ API والواجهة معاً."
    };
}
