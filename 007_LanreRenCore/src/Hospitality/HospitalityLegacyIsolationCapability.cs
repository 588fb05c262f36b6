using LanreRen.Core.Activity;

namespace LanreRen.Core.Hospitality;

/// <summary>
/// Industry-wide isolation anchor: hospitality travel/event must keep CRM + assets
/// and must not materialize or query hotel PMS operational tables.
/// </summary>
public static class HospitalityLegacyIsolationCapability
{
    /// <summary>
    /// Travel and event codes that always count as dedicated legacy profiles unless the PMS check
    /// claims them first.
    /// </summary>
    private static readonly HashSet<string> PilotCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "travel_agency", "tour_operator", "event_management",
    };

    /// <summary>Travel/event pilots + any other non-PMS hospitality profile.</summary>
    public static bool IsDedicated(string? activityCode)
    {
        // Blank input is never a legacy profile.
        if (string.IsNullOrWhiteSpace(activityCode))
        {
            return false;
        }

        // A PMS code must never fall into the CRM and asset pack. That is why this check runs
        // before the taxonomy lookup.
        if (HotelPmsCapability.IsDedicated(activityCode))
        {
            return false;
        }

        // Matching uses the resolved node's code, not the raw input, so aliases that resolve to a
        // pilot code also qualify.
        var node = ActivityTaxonomy.Resolve(activityCode);
        if (PilotCodes.Contains(node.Code))
        {
            return true;
        }

        // Outside the pilots, a code qualifies only if it is both in the live set and in the
        // hospitality category. Without the package override, the live set leaves just hotel and
        // resort, which the PMS check has already excluded.
        return HospitalityCapability.IsLive(node.Code, [])
            && string.Equals(node.Category, "hospitality", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Tables owned by shipped travel/event flows today.</summary>
    public static readonly string[] OwnedTableNames =
    [
        "crm_leads",
        "crm_opportunities",
        "assets",
        "orders",
    ];

    /// <summary>Shared platform tables — always allowed.</summary>
    public static readonly string[] CoreIntegrationTables =
    [
        "parties",
        "invoices",
        "payments",
        "commercial_invoices",
    ];

    /// <summary>
    /// Hotel PMS tables that a travel or event flow must not read or create.
    /// </summary>
    public static readonly string[] ForbiddenOperationalSources =
    [
        "hotel_properties",
        "hotel_rooms",
        "hotel_reservations",
        "hotel_folios",
        "hotel_guests",
        "hotel_service_orders",
    ];
}
