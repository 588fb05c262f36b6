using LanreRen.Core.Activity;

namespace LanreRen.Core.Bakery;

/// <summary>
/// Declares that bakery operation for a resolved activity is a DEDICATED vertical
/// (its own recipe / production / shift / waste / quality aggregates), isolated
/// from hotel hospitality operational an health operational. Classes that do not use bakery code remain
/// unaffected — cross-vertical reuse needs an explicit port, never a shared aggregate.
/// </summary>
public static class BakeryIsolationCapability
{
    /// <summary>True for the bakery-family pilot codes and for activities where bakery is live.</summary>
    public static bool IsDedicated(string activityCode)
    {
        // Blank or whitespace codes are never bakery, so the taxonomy is never asked to resolve
        // them.
        if (string.IsNullOrWhiteSpace(activityCode)) return false;
        // Pilot and live checks use the resolved node's code, not the raw input, so any code
        // resolving to a bakery node counts as bakery.
        var node = ActivityTaxonomy.Resolve(activityCode);
        // Pilot codes count as dedicated whether or not the bakery capability is live for them.
        if (PilotCodes.Contains(node.Code)) return true;
        // Passes an empty list as the second argument, so the live check sees no extra entries
        // from this caller.
        return BakeryCapability.IsLive(node.Code, Array.Empty<string>());
    }

    /// <summary>
    /// Bakery operators never OPERATE on the shopping-grade Commerce product catalog,
    /// on generic invoices vs fulfillment, generic PO voucher, or generic pos menu.
    /// Stock ledger remains the authoritative inventory truth behind the scenes.
    /// </summary>
    public static bool ForbidsGenericProductCatalogInPrimaryUx(string activityCode) => IsDedicated(activityCode);

    /// <summary>The 12 bakery-owned tables (under bakery_ prefix). Stock/product/warehouse/order-reference are the only foreign links.</summary>
    public static readonly string[] OwnedTableNames =
    {
        "bakery_recipes","bakery_recipe_lines","bakery_production_orders","bakery_production_material_lines",
        "bakery_shifts","bakery_waste_entries","bakery_quality_checks","bakery_routes","bakery_route_stops",
        "bakery_vehicles","bakery_dispatch_runs","bakery_dispatch_lines",
    };

    /// <summary>Core spine tables bakery may join through referenced SOURCE DOCUMENTS and stock balances — no foreign keys.</summary>
    public static readonly string[] CoreIntegrationTables = { "products","stock_entries","warehouses","orders","parties" };

    /// <summary>Hospitality + healthcare source documents — bakery queries/services must never join or write these.</summary>
    public static readonly string[] ForbiddenOperationalSources =
    {
        "hotel_properties","hotel_rooms","hotel_reservations","hotel_folios","hotel_guests",
        "health_encounters","health_patients","health_prescriptions",
    };

    /// <summary>
    /// Case-insensitive, so "Bakery" and "CENTRAL_BAKERY" also match the pilot set.
    /// </summary>
    private static readonly HashSet<string> PilotCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "bakery", "central_bakery", "confectionery",
    };
}
