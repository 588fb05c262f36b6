/*
 * Decides whether the desktop API's local catalog is ready and drives its refresh through
 * DesktopMaintenanceClient.RefreshLocalCatalogAsync. Readiness means DesktopLocalCatalog loads a
 * catalog that is valid for startup. The warmup loop checks it before, between and after refresh
 * attempts, and returns (Ok, Message) with either the client's message or a fixed Arabic one.
 */
namespace LanreRen.Core.Desktop;

/// <summary>First-run API bootstrap: local catalog warmup.</summary>
public static class DesktopApiBootstrap
{
    public const string FullyReadySummaryAr = "يعمل — جاهز بالكامل";
    public const string CatalogWarmupSummaryAr = "جاري تحديث الذاكرة المحلية…";

    public static bool NeedsLocalCatalogRefresh(string contentRoot) =>
        DesktopLocalCatalog.NeedsRefresh(contentRoot);

    public static bool IsFullyReady(string contentRoot)
    {
        var catalog = DesktopLocalCatalog.TryLoad(contentRoot);
        return DesktopLocalCatalog.IsValidForStartup(contentRoot, catalog);
    }

    public static Task<(bool Ok, string? Message)> RefreshLocalCatalogIfNeededAsync(
        string contentRoot,
        HostEndpoint endpoint,
        CancellationToken cancellationToken = default)
    {
        // When no refresh is needed, this skips the call and reports success with a fixed message.
        // Otherwise it requests a non-forced refresh.
        if (!NeedsLocalCatalogRefresh(contentRoot))
        {
            return Task.FromResult<(bool, string?)>((true, "الذاكرة المحلية محدّثة."));
        }

        return DesktopMaintenanceClient.RefreshLocalCatalogAsync(
            endpoint,
            maintenanceKey: null,
            cancellationToken,
            force: false);
    }

    /// <summary>
    /// Retries catalog refresh until the local catalog is valid for startup.
    /// </summary>
    public static async Task<(bool Ok, string? Message)> EnsureLocalCatalogWarmupAsync(
        string contentRoot,
        HostEndpoint endpoint,
        int maxAttempts = 4,
        CancellationToken cancellationToken = default)
    {
        if (IsFullyReady(contentRoot))
        {
            return (true, "الذاكرة المحلية محدّثة — جميع الجداول جاهزة.");
        }

        string? lastMessage = "";
        // Each attempt keeps the client's message so the final result can report the last one. A
        // successful call that still leaves the catalog not ready waits 300 ms and tries again.
        for (var attempt = 1; attempt <= maxAttempts; attempt++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var (ok, message) = await DesktopMaintenanceClient.RefreshLocalCatalogAsync(
                endpoint,
                maintenanceKey: null,
                cancellationToken,
                force: false);
            lastMessage = message;

            if (!ok)
            {
                // Backoff after a failed call is 500 ms for attempts 1 and 2 and 1200 ms after
                // that. With the default four attempts failing, the waits are 500, 500, 1200, 1200
                // ms, including one after the last call.
                await Task.Delay(TimeSpan.FromMilliseconds(attempt < 3 ? 500 : 1200), cancellationToken);
                continue;
            }

            if (IsFullyReady(contentRoot))
            {
                return (true, string.IsNullOrWhiteSpace(message)
                    ? "تم تحديث جميع الجداول في الذاكرة المحلية."
                    : message);
            }

            await Task.Delay(300, cancellationToken);
        }

        // This is reached directly when maxAttempts is 0 or less. Failure is returned only if this
        // last check also fails.
        if (IsFullyReady(contentRoot))
        {
            return (true, lastMessage);
        }

        return (
            false,
            string.IsNullOrWhiteSpace(lastMessage)
                ? "تعذّر إكمال تحديث جميع الجداول في الذاكرة المحلية."
                : lastMessage);
    }

    /// <summary>
    /// This sends force: true and skips the local readiness check.
    /// </summary>
    public static Task<(bool Ok, string? Message)> ForceRefreshAllTablesAsync(
        HostEndpoint endpoint,
        CancellationToken cancellationToken = default) =>
        DesktopMaintenanceClient.RefreshLocalCatalogAsync(
            endpoint,
            maintenanceKey: null,
            cancellationToken,
            force: true);
}
