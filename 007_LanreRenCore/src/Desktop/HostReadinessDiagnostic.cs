/*
 * Turns fields parsed from the host's readiness report into a short Arabic summary and an optional
 * longer hint. Both methods test conditions in a fixed priority, so an earlier problem such as a
 * bootstrap error hides later ones like an unlicensed install.
 */
namespace LanreRen.Core.Desktop;

public sealed record HostReadinessDiagnostic(
    bool Ready,
    string Status,
    string BootstrapPhase,
    bool BootstrapFailed,
    string? BootstrapError,
    bool DatabaseOk,
    bool LicenseAllowed,
    string? LicenseWarning,
    bool SchemaReady,
    bool BootstrapComplete)
{
    public string SummarizeAr()
    {
        if (Ready)
            return "يعمل — جاهز بالكامل";

        // Failure is recognised from either the flag or the raw status text. The host's own error
        // text, capped at 72 characters, is preferred over the generic message.
        if (BootstrapFailed || string.Equals(Status, "bootstrap_failed", StringComparison.OrdinalIgnoreCase))
        {
            return !string.IsNullOrWhiteSpace(BootstrapError)
                ? Truncate(BootstrapError, 72)
                : "فشل تهيئة قاعدة البيانات";
        }

        if (string.Equals(BootstrapPhase, "Running", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(BootstrapPhase, "Pending", StringComparison.OrdinalIgnoreCase))
        {
            return "جاري تهيئة قاعدة البيانات…";
        }

        // string.Equals treats a null phase as not "Complete", so a not_ready status with no
        // bootstrap phase also shows the initializing text.
        if (string.Equals(Status, "not_ready", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(BootstrapPhase, "Complete", StringComparison.OrdinalIgnoreCase))
        {
            return "جاري تهيئة قاعدة البيانات…";
        }

        if (!DatabaseOk)
            return "تعذّر الاتصال بـ SQL Anywhere";

        if (!LicenseAllowed)
        {
            return !string.IsNullOrWhiteSpace(LicenseWarning)
                ? Truncate(LicenseWarning, 72)
                : "الترخيص غير مفعّل";
        }

        if (BootstrapComplete && !SchemaReady)
            return "جاري مزامنة مخطط القاعدة…";

        // Getting here with every component healthy means only the Ready flag is still false.
        if (BootstrapComplete && DatabaseOk && LicenseAllowed)
            return "الـ API يعمل — انتظر اكتمال /ready";

        return "يعمل — غير جاهز بالكامل";
    }

    public string? DetailAr()
    {
        if (Ready)
            return null;

        // Unlike the summary, error text is returned in full, and even when bootstrap is not
        // marked failed.
        if (!string.IsNullOrWhiteSpace(BootstrapError))
            return BootstrapError;

        if (!DatabaseOk)
            return "شغّل TELRINIA-DbServer أو تحقق من Database:SqlAnywhereFile في appsettings.Production.json";

        if (!LicenseAllowed)
            return LicenseWarning ?? "راجع ملف الترخيص في ProgramData\\TELRINIA";

        if (BootstrapComplete && !SchemaReady)
            return "قد يستغرق ذلك دقائق عند أول إقلاع مع آلاف الجداول.";

        if (BootstrapComplete && DatabaseOk && LicenseAllowed && !Ready)
            return "GET /v1/health/ready يجب أن يعيد status=ready. حدّث الذاكرة المحلية من القائمة إن لزم.";

        return null;
    }

    /// <summary>
    /// A 100-character value becomes its first 72 characters plus an ellipsis, 73 in total.
    /// </summary>
    private static string Truncate(string value, int max) =>
        value.Length <= max ? value : value[..max] + "…";
}
