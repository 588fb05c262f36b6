using LanreRen.Core.Activity;

namespace LanreRen.Core.Commerce;

/// <summary>
/// Marks Logistics & Transport as a first-class dedicated commerce surface (not a retail skin alias).
/// </summary>
public static class LogisticsCommerceIsolationCapability
{
    /// <summary>
    /// Matched without regard to case, so Courier and courier are treated the same.
    /// </summary>
    private static readonly HashSet<string> PilotCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "courier"
    };

    /// <summary>
    /// The pilot set is checked against the resolved node code, so a code that resolves to courier
    /// counts as dedicated too. Blank input returns false before any lookup.
    /// </summary>
    public static bool IsDedicated(string? activityCode)
    {
        if (string.IsNullOrWhiteSpace(activityCode))
            return false;
        var node = ActivityTaxonomy.Resolve(activityCode);
        if (PilotCodes.Contains(node.Code))
            return true;
        return string.Equals(
            node.Category,
            "logistics",
            StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Tables that must remain logistics-domain.</summary>
    public static readonly string[] OwnedTableNames =
    [
        "commercial_orders",
        "commercial_deliveries",
        "products",
        "stock_entries",
        "parties",
        "crm_leads"
    ];

    /// <summary>Shared Core writers allowed for dispatch integration (adapter rows only).</summary>
    public static readonly string[] CoreIntegrationTables =
    [
        "invoices",
        "payments",
        "warehouses"
    ];

    /// <summary>Never write or read operational truth from hospitality/POS/vertical joins.</summary>
    public static readonly string[] ForbiddenOperationalSources =
    [
        "hotel_reservations",
        "health_encounters",
        "automotive_vehicles"
    ];
}
