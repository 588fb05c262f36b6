using LanreRen.Core.Activity;

namespace LanreRen.Core.RealEstate;

/// <summary>
/// Dedicated real-estate OLTP slice: <c>assets</c> (unit register) + <c>asset_lease_schedule_lines</c> (lease contracts),
/// marketing CRM + projects, and Core GL/AR via <c>/v1/realestate</c> only.
/// </summary>
public static class RealEstateIsolationCapability
{
    /// <summary>Tables owned by the real-estate backend host (host isolation hooks).</summary>
    public static readonly string[] OwnedTableNames =
    [
        "assets",
        "asset_lease_schedule_lines",
        "crm_leads",
        "crm_opportunities",
        "projects",
    ];

    /// <summary>Core-integration only — do not add columns.</summary>
    public static readonly string[] CoreIntegrationTables =
    [
        "parties",
        "invoices",
        "invoice_lines",
        "payments",
    ];

    /// <summary>Hotel/health rows must never be copied into re OLTP.</summary>
    public static readonly string[] ForbiddenOperationalSources =
    [
        "hotel_properties",
        "hotel_rooms",
        "hotel_reservations",
        "hotel_folios",
        "hotel_guests",
        "health_encounters",
        "automotive_vehicles",
    ];

    /// <summary>
    /// Pilot codes are dedicated regardless of category or construction-family checks.
    /// </summary>
    private static readonly HashSet<string> PilotCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "real_estate",
        "property_management",
    };

    /// <summary>
    /// Order matters: pilot codes first, then the realestate category, and construction-family
    /// codes in that category are excluded before the final check.
    /// </summary>
    public static bool IsDedicated(string? activityCode)
    {
        if (string.IsNullOrWhiteSpace(activityCode))
            return false;

        // The resolved node code and category are used rather than the raw input, so aliases
        // resolve to their canonical node first.
        var node = ActivityTaxonomy.Resolve(activityCode);
        if (PilotCodes.Contains(node.Code))
            return true;

        if (!string.Equals(node.Category, "realestate", StringComparison.OrdinalIgnoreCase))
            return false;
        if (ActivityOperationalBlueprint.IsConstructionFamily(node.Code))
            return false;

        // Reaching here the category is already realestate, so this returns true for every
        // remaining code.
        return RealEstateCapability.IsLive(node.Code, [])
               || string.Equals(node.Category, "realestate", StringComparison.OrdinalIgnoreCase);
    }
}
