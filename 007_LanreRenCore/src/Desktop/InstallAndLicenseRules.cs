/*
 * Maps installer input text to an InstallOperationMode and gives each mode an Arabic title and
 * description. It also holds the production host's database and listening settings. Parse, Title
 * and Description each use a catch-all case, so unmatched input or any other mode value falls to
 * the single-machine Standalone install instead of failing.
 */
namespace LanreRen.Core.Desktop;

public static class InstallOperationModeRules
{
    /// <summary>
    /// Input is trimmed and lower-cased before matching, so " LAN-Server " gives Server, while
    /// null, empty or unknown text such as "desktop" gives Standalone.
    /// </summary>
    public static InstallOperationMode Parse(string? value)
        => (value ?? "").Trim().ToLowerInvariant() switch
        {
            "server" or "lan-server" or "lanserver" => InstallOperationMode.Server,
            "client" or "remote" or "lan-client" or "lanclient" => InstallOperationMode.Client,
            "update" or "upgrade" or "patch" => InstallOperationMode.Update,
            _ => InstallOperationMode.Standalone
        };

    public static string Title(InstallOperationMode mode) => mode switch
    {
        InstallOperationMode.Server => "خادم شبكة (قاعدة + API)",
        InstallOperationMode.Client => "عميل شبكة (واجهة فقط)",
        InstallOperationMode.Update => "تحديث تثبيت موجود",
        _ => "جهاز شخصي (قاعدة + API + واجهة)"
    };

    /// <summary>
    /// Arabic text shown to the user; the Update text promises that lanreren.db and attachments are
    /// kept, so the update path must hold to that.
    /// </summary>
    public static string Description(InstallOperationMode mode) => mode switch
    {
        InstallOperationMode.Server =>
            "تثبيت على خادم الشبكة: dbsrv17 + LanreRen.Host + أدوات التشغيل. الأجهزة الأخرى تستخدم وضع العميل.",
        InstallOperationMode.Client =>
            "تثبيت واجهة TELRINIA-Client فقط — يتصل بـ API على خادم موجود (بدون قاعدة محلية).",
        InstallOperationMode.Update =>
            "تحديث ملفات التطبيق مع فحص وترقية قاعدة البيانات — دون حذف lanreren.db أو المرفقات.",
        _ =>
            "تثبيت شامل على جهاز واحد: SQL Anywhere + API + واجهة TELRINIA.exe."
    };
}

public sealed class ProductionHostSettings
{
    public string FilePath { get; init; } = "";
    public bool FileExists { get; init; }
    /// <summary>
    /// Settable unlike the init-only file fields, and not derived from SqlAnywherePassword, so it
    /// must be kept in step by whoever sets the password.
    /// </summary>
    public bool PasswordConfigured { get; set; }
    public string? NoteAr { get; init; }

    public string Provider { get; set; } = "SqlAnywhere";
    public string SqlAnywhereFile { get; set; } = Data.SqlAnywhereRules.DefaultDatabaseFile;
    public string SqlAnywhereEngine { get; set; } = "lanreren";
    public string SqlAnywhereMode { get; set; } = "Personal";
    public string SqlAnywhereServerHost { get; set; } = "127.0.0.1";
    /// <summary>
    /// 2638 is the standard SQL Anywhere TCP port, used when connecting to a network server on
    /// SqlAnywhereServerHost.
    /// </summary>
    public int SqlAnywherePort { get; set; } = 2638;
    public bool SqlAnywhereUtf8 { get; set; } = true;
    public string SqlAnywhereUser { get; set; } = "dba";
    public string SqlAnywherePassword { get; set; } = "";
    public string ListenUrl { get; set; } = "http://0.0.0.0:5080";
    public bool AllowLanClients { get; set; } = true;
}
