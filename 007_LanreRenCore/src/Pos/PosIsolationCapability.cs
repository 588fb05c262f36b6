/*
 * Decides whether an activity gets the dedicated food POS pack, and lists the table names that
 * pack owns, the core tables it integrates with and the forbidden operational sources. IsDedicated
 * holds the only logic, and ForbidsGenericProductCatalogInPrimaryUx returns exactly its result.
 */
using LanreRen.Core.Activity;
using LanreRen.Core.Bakery;

namespace LanreRen.Core.Pos;

public static class PosIsolationCapability
{
    private static readonly HashSet<string> PilotCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "restaurant", "cafe", "fast_food",
    };

    public static readonly string[] OwnedTableNames =
    [
        "pos_terminals", "pos_shifts", "pos_floors", "pos_tables",
        "pos_orders", "pos_order_lines", "pos_modifier_groups", "pos_modifier_options",
        "pos_product_modifiers", "pos_combos", "pos_combo_slots", "pos_combo_slot_options",
        "pos_kitchen_stations", "pos_kitchen_tickets", "pos_recipes", "pos_recipe_lines", "pos_settings",
    ];

    public static readonly string[] CoreIntegrationTables =
    [
        "products", "stock_entries", "payments", "invoices",
    ];

    public static readonly string[] ForbiddenOperationalSources =
    [
        "hotel_properties", "hotel_rooms", "hotel_reservations", "hotel_folios", "hotel_guests",
        "health_encounters", "health_patients", "bakery_production_orders", "bakery_dispatch_runs",
    ];

    /// <summary>
    /// Blank codes are false. The bakery check runs first, so a code the bakery pack treats as
    /// dedicated never gets this pack. After that, pilot codes are true, and any other code must be
    /// in the food category and reach "restaurant" on its parent chain before "bakery" or
    /// "food_manufacturing".
    /// </summary>
    public static bool IsDedicated(string? activityCode)
    {
        if (string.IsNullOrWhiteSpace(activityCode))
            return false;
        var node = ActivityTaxonomy.Resolve(activityCode);
        if (BakeryIsolationCapability.IsDedicated(node.Code))
            return false;

        if (PilotCodes.Contains(node.Code))
            return true;

        if (!string.Equals(node.Category, "food", StringComparison.OrdinalIgnoreCase))
            return false;

        var current = node.Code;
        // Example: a food-category code whose parent is "restaurant" returns true on the second
        // pass, while reaching the taxonomy root without a match returns false.
        while (true)
        {
            if (string.Equals(current, "restaurant", StringComparison.OrdinalIgnoreCase))
                return true;
            if (string.Equals(current, "bakery", StringComparison.OrdinalIgnoreCase)
                || string.Equals(current, "food_manufacturing", StringComparison.OrdinalIgnoreCase))
                return false;
            var parent = ActivityTaxonomy.Resolve(current);
            if (string.IsNullOrWhiteSpace(parent.Parent))
                return false;
            current = parent.Parent;
        }
    }

    public static bool ForbidsGenericProductCatalogInPrimaryUx(string? activityCode) =>
        IsDedicated(activityCode);
}
