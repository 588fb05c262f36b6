/*
 * Maps wholesale report ids to catalog report ids and checks whether an id is a known wholesale
 * report.
 */
namespace LanreRen.Core.Commerce;

/// <summary>
/// Resolves wholesale workspace preview ids to backend report catalog ids when a finance report exists.
/// </summary>
public static class WholesaleReportCatalogMap
{
    public static string? TryCatalogReportId(string? wholesaleReportId)
    {
        if (string.IsNullOrWhiteSpace(wholesaleReportId))
            return null;

        // Ids are trimmed and lowercased first, so " Wholesale.Daily-Sales " maps to
        // "sales-register"; any id not listed returns null.
        return wholesaleReportId.Trim().ToLowerInvariant() switch
        {
            "wholesale.daily-sales" => "sales-register",
            "wholesale.sales-by-customer" => "customer-statement",
            "wholesale.sales-margin" => "profit-loss",
            "wholesale.customer-aging" => "ar-ageing",
            "wholesale.stock-available" => "stock-ledger",
            _ => null,
        };
    }

    public static bool IsKnownWholesaleReport(string? wholesaleReportId)
    {
        // Null becomes an empty string. Known ids come from the dashboard's report list, not from
        // the switch above, so an id can be known without a catalog mapping.
        var id = (wholesaleReportId ?? "").Trim().ToLowerInvariant();
        return WholesaleDistributionDashboard.CatalogReports().Any(r =>
            r.Equals(id, StringComparison.OrdinalIgnoreCase));
    }
}
