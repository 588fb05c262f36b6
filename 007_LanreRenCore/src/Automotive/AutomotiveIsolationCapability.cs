/*
 * Decides whether an activity code belongs to the dedicated automotive pack. It also lists table
 * names in three groups: tables the pack owns, shared core tables it integrates with, and other
 * activities' tables named as forbidden sources. IsDedicated is the gate used by the domain note
 * and the menu shell. It checks a small case-insensitive pilot list against the resolved node's
 * code first, then falls back to the node's category plus a live-capability check.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Automotive;

/// <summary>تحديد النشاط المخصص للسيارات وجداوله المملوكة.</summary>
public static class AutomotiveIsolationCapability
{
    /// <summary>
    /// Here readonly fixes only the array reference; any caller can still overwrite the elements of
    /// these public arrays.
    /// </summary>
    public static readonly string[] OwnedTableNames =
    {
        "automotive_vehicles",
        "automotive_installment_contracts",
        "automotive_installment_lines",
        "automotive_rental_contracts",
        "automotive_rental_charges",
        "automotive_rental_checklists",
        "automotive_rental_violations",
        "automotive_maintenance_orders",
        "automotive_truck_trips",
        "automotive_vehicle_events",
        "automotive_vehicle_status_changes",
        "automotive_commissions",
        "automotive_vehicle_reservations"
    };

    public static readonly string[] CoreIntegrationTables =
    {
        "parties",
        "invoices",
        "invoice_lines",
        "payments",
        "products",
        "assets"
    };

    public static readonly string[] ForbiddenOperationalSources =
    {
        "hotel_properties",
        "hotel_rooms",
        "hotel_reservations",
        "hotel_folios",
        "hotel_guests",
        "health_encounters",
        "health_patients",
        "bakery_production_orders",
        "pos_orders"
    };

    /// <summary>
    /// Codes are matched against the resolved node's Code rather than the raw input, and case is
    /// ignored.
    /// </summary>
    private static readonly HashSet<string> PilotCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "auto_dealer",
        "car_dealer",
        "car_rental"
    };

    public static bool IsDedicated(string activityCode)
    {
        // Blank or whitespace input returns false before ActivityTaxonomy.Resolve is reached.
        if (string.IsNullOrWhiteSpace(activityCode))
        {
            return false;
        }

        var node = ActivityTaxonomy.Resolve(activityCode);
        if (PilotCodes.Contains(node.Code))
        {
            return true;
        }

        // Both conditions must hold: the category must be "automotive" in any case, and IsLive
        // must accept the code with an empty second argument.
        return string.Equals(node.Category, "automotive", StringComparison.OrdinalIgnoreCase)
               && AutomotiveCapability.IsLive(node.Code, Array.Empty<string>());
    }

    /// <summary>
    /// This returns false for every input, including blank codes.
    /// </summary>
    public static bool ForbidsGenericProductCatalogInPrimaryUx(string activityCode) => false;
}
