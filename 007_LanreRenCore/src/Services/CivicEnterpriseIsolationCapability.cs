/*
 * Marks activities as belonging to the civic domain and lists the tables it owns, the core tables
 * it integrates with and the operational sources it must not read.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Services;

/// <summary>Civic domain PoC: dedicated consultation/association rail, native CRM + projects.</summary>
public static class CivicEnterpriseIsolationCapability
{
    private static readonly HashSet<string> PilotCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "association",
    };

    public static readonly string[] OwnedTableNames =
    [
        "crm_leads", "crm_opportunities", "projects", "project_parties", "orders", "parties",
    ];

    public static readonly string[] CoreIntegrationTables =
    [
        "invoices", "payments", "employees",
    ];

    public static readonly string[] ForbiddenOperationalSources =
    [
        "hotel_reservations", "health_encounters", "automotive_vehicles", "products",
    ];

    public static bool IsDedicated(string? activityCode)
    {
        if (string.IsNullOrWhiteSpace(activityCode))
            return false;

        // The code is resolved through the taxonomy first. The activity is dedicated when the
        // resolved code is the pilot "association" or its category is "civic" in any case.
        var node = ActivityTaxonomy.Resolve(activityCode);
        if (PilotCodes.Contains(node.Code))
            return true;

        return string.Equals(node.Category, "civic", StringComparison.OrdinalIgnoreCase);
    }
}
