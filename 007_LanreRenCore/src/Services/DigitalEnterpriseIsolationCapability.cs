/*
 * Marks activities as belonging to the digital domain and lists its owned tables, core integration
 * tables and forbidden operational sources.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Services;

/// <summary>Digital domain PoC: SaaS/agency rail native to subscription tables; no generic services copy.</summary>
public static class DigitalEnterpriseIsolationCapability
{
    private static readonly HashSet<string> PilotCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "saas",
    };

    public static readonly string[] OwnedTableNames =
    [
        "crm_leads", "crm_opportunities", "orders", "projects", "parties",
    ];

    public static readonly string[] CoreIntegrationTables =
    [
        "invoices", "payments", "products",
    ];

    public static readonly string[] ForbiddenOperationalSources =
    [
        "hotel_reservations", "health_encounters", "bakery_production_orders",
    ];

    public static bool IsDedicated(string? activityCode)
    {
        // Blank codes are rejected before the taxonomy lookup. Otherwise the resolved node
        // qualifies through the pilot code "saas" or a "digital" category, compared without regard
        // to case.
        if (string.IsNullOrWhiteSpace(activityCode))
            return false;

        var node = ActivityTaxonomy.Resolve(activityCode);
        if (PilotCodes.Contains(node.Code))
            return true;

        return string.Equals(node.Category, "digital", StringComparison.OrdinalIgnoreCase);
    }
}
