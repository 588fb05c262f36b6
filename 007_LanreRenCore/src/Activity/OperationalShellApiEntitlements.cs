/*
 * Maps a set of licensed menu ids to whether a shell commercial area is granted. Each of sales,
 * purchasing, inventory and pos accepts its own id, a role id, or vertical-specific menu ids, and
 * role_manager grants all four. Parties is always granted. Any other area needs its own id to be
 * present in the set.
 */
namespace LanreRen.Core.Activity;

/// <summary>
/// When /api/activity/context omits a shell feature flag but TURNKEY license
/// returned commercial menu ids — align API gates with menu visibility (same tenant).
/// </summary>
public static class OperationalShellApiEntitlements
{
    /// <summary>
    /// Invoice API access follows the sales menu block.
    /// </summary>
    public static bool EntitlesInvoiceApi(IReadOnlyCollection<string> menus) =>
        EntitlesCommercialMenu(menus, "sales");

    /// <summary>True if this install grants the given shell commercial menu block.</summary>
    public static bool EntitlesCommercialMenu(IReadOnlyCollection<string> menus, string commercialMenu)
    {
        // Menu ids match ignoring case, but the commercialMenu switch is case-sensitive. So
        // "Sales" falls to the default branch, where only a "sales" menu id in any case grants it,
        // and role_manager or vertical ids do not.
        bool Has(string id) =>
            menus.Contains(id, StringComparer.OrdinalIgnoreCase);

        // role_manager unlocks the four named areas but not areas handled by the default branch.
        var roleManager = Has("role_manager");

        return commercialMenu switch
        {
            "sales" =>
                roleManager
                || Has("sales")
                || Has("role_billing")
                || Has("health_billing")
                || Has("bakery_retail_billing")
                || Has("automotive_showroom_billing")
                || Has("hotel_guest_billing")
                || Has("commerce_billing"),
            "purchasing" =>
                roleManager
                || Has("purchasing")
                || Has("commerce_procurement")
                || Has("role_procurement")
                || Has("health_procurement")
                || Has("bakery_procurement")
                || Has("automotive_parts_procurement")
                || Has("hotel_procurement"),
            "inventory" =>
                roleManager
                || Has("inventory")
                || Has("role_stores")
                || Has("health_stores")
                || Has("bakery_stores")
                || Has("automotive_parts_stores")
                || Has("hotel_stores")
                || Has("commerce_stores"),
            "pos" =>
                roleManager
                || Has("pos")
                || Has("commerce_counter_pos")
                || Has("role_counter")
                || Has("health_pharmacy_pos")
                || Has("bakery_counter_pos")
                || Has("automotive_service_pos")
                || Has("hotel_fb_pos"),
            "parties" => true,
            _ =>
                Has(commercialMenu)
        };
    }
}
