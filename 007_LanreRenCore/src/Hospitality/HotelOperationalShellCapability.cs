/*
 * For an activity code that HotelPmsCapability.IsDedicated accepts, Apply rewrites a sidebar menu
 * list in place. It removes the generic sales, purchasing, inventory and POS entries and inserts
 * hotel entries before the finance entry, or at the end when there is no finance entry. Reception
 * is always added. Each other hotel entry is added only when its generic counterpart was present.
 * Matching ignores case, and an entry that is already present is not added twice.
 */
namespace LanreRen.Core.Hospitality;

/// <summary>
/// واجهة تشغيلية فندقية منتقاة — تُستبدل قوائم المبيعات والمشتريات والمخزون ونقاط البيع العامة بقوائم فندقية لمن لديه الوحدة.
/// </summary>
public static class HotelOperationalShellCapability
{
    public const string ReceptionMenuId = "hotel_reception";
    public const string GuestBillingMenuId = "hotel_guest_billing";
    public const string ProcurementMenuId = "hotel_procurement";
    public const string StoresMenuId = "hotel_stores";
    public const string FbPosMenuId = "hotel_fb_pos";

    private static readonly HashSet<string> HiddenGenericMenuSet = new(StringComparer.OrdinalIgnoreCase)
    {
        "sales", "purchasing", "inventory", "pos",
    };

    public static bool Applies(string? activityCode) => HotelPmsCapability.IsDedicated(activityCode);

    public static void Apply(List<string> menus, string? activityCode)
    {
        if (!Applies(activityCode))
            return;

        // These flags must be read before RemoveAll below, because RemoveAll deletes the very
        // entries they test for.
        var hadSales = menus.Any(m => m.Equals("sales", StringComparison.OrdinalIgnoreCase));
        var hadPurchasing = menus.Any(m => m.Equals("purchasing", StringComparison.OrdinalIgnoreCase));
        var hadInventory = menus.Any(m => m.Equals("inventory", StringComparison.OrdinalIgnoreCase));
        var hadPos = menus.Any(m => m.Equals("pos", StringComparison.OrdinalIgnoreCase));

        menus.RemoveAll(m => HiddenGenericMenuSet.Contains(m));

        var financeIdx = menus.FindIndex(m => m.Equals("finance", StringComparison.OrdinalIgnoreCase));
        // Example: [home, sales, finance] becomes [home, finance] after removal, so insertAt is 1
        // and the result is [home, hotel_reception, hotel_guest_billing, finance].
        var insertAt = financeIdx >= 0 ? financeIdx : menus.Count;

        if (!menus.Contains(ReceptionMenuId, StringComparer.OrdinalIgnoreCase))
        {
            // insertAt advances after each insert, so the hotel entries keep the order reception,
            // procurement, stores, guest billing, F&B POS.
            menus.Insert(insertAt++, ReceptionMenuId);
        }

        if (hadPurchasing && !menus.Contains(ProcurementMenuId, StringComparer.OrdinalIgnoreCase))
        {
            menus.Insert(insertAt++, ProcurementMenuId);
        }

        if (hadInventory && !menus.Contains(StoresMenuId, StringComparer.OrdinalIgnoreCase))
        {
            menus.Insert(insertAt++, StoresMenuId);
        }

        if (hadSales && !menus.Contains(GuestBillingMenuId, StringComparer.OrdinalIgnoreCase))
        {
            menus.Insert(insertAt++, GuestBillingMenuId);
        }

        if (hadPos && !menus.Contains(FbPosMenuId, StringComparer.OrdinalIgnoreCase))
        {
            menus.Insert(insertAt, FbPosMenuId);
        }
    }
}
