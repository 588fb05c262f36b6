using LanreRen.Core.Bakery;

namespace LanreRen.Core.Activity;

/// <summary>
/// Industrial manufacturing as a dedicated pack: production runs on products, stock and
/// commercial orders — never on bakery_* production — and integrates with Core billing.
/// </summary>
public static class ManufacturingIsolationCapability
{
    private const string RootCode = "manufacturing";

    public static readonly string[] OwnedTableNames =
    [
        "products", "stock_entries", "commercial_orders", "item_categories", "measure_units",
    ];

    public static readonly string[] CoreIntegrationTables =
    [
        "warehouses", "parties", "invoices", "payments",
    ];

    public static readonly string[] ForbiddenOperationalSources =
    [
        "bakery_recipes", "bakery_production_orders", "bakery_production_material_lines",
        "hotel_properties", "hotel_rooms", "hotel_reservations", "hotel_folios", "hotel_guests",
        "health_encounters", "health_patients",
    ];

    /// <summary>
    /// The manufacturing node and every specialization under it (textile, metal, …) are
    /// dedicated; a dedicated bakery activity never is.
    /// </summary>
    public static bool IsDedicated(string? activityCode)
    {
        if (string.IsNullOrWhiteSpace(activityCode))
            return false;

        var node = ActivityTaxonomy.Resolve(activityCode);
        if (BakeryIsolationCapability.IsDedicated(node.Code))
            return false;

        // Walks up the parent chain until manufacturing or a root; the step limit keeps a cycle
        // in the taxonomy from looping forever.
        var current = node;
        for (var step = 0; step < 16; step++)
        {
            if (string.Equals(current.Code, RootCode, StringComparison.OrdinalIgnoreCase))
                return true;
            if (string.IsNullOrWhiteSpace(current.Parent))
                return false;
            current = ActivityTaxonomy.Resolve(current.Parent);
        }

        return false;
    }
}
