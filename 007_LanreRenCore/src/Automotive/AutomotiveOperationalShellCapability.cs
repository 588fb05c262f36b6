/*
 * Rewrites a menu id list in place for dedicated automotive activities. It removes the generic
 * sales, purchasing, inventory and POS entries and inserts activity-specific entries as one block
 * just before "finance", or at the end if "finance" is absent. Which replacements appear depends
 * on which generic entries were present before removal, so the presence checks must run before
 * RemoveAll. Non-dedicated activity codes leave the list untouched.
 */
using LanreRen.Core.Automotive;

namespace LanreRen.Core.Automotive;

/// <summary>
/// منظر تشغيل المعرض/القطع/الغراج — يستبدل قوائم المبيعات والمشتريات والمخزون وPOS العامة بقوائم النشاط.
/// </summary>
public static class AutomotiveOperationalShellCapability
{
    /// <summary>
    /// Apply inserts these ids, and its Contains checks compare them without regard to case.
    /// </summary>
    public const string ReceptionMenuId = "automotive_reception";
    public const string ShowroomBillingMenuId = "automotive_showroom_billing";
    public const string PartsProcurementMenuId = "automotive_parts_procurement";
    public const string PartsStoresMenuId = "automotive_parts_stores";
    public const string ServicePosMenuId = "automotive_service_pos";

    public static bool Applies(string activityCode) =>
        AutomotiveIsolationCapability.IsDedicated(activityCode);

    /// <summary>قوائم عامة تُخفى في نشاط السيارات.</summary>
    private static readonly HashSet<string> HiddenGenericMenuSet = new(StringComparer.OrdinalIgnoreCase)
    {
        "sales",
        "purchasing",
        "inventory",
        "pos"
    };

    /// <summary>
    /// Example trace: ["home","sales","inventory","finance"] becomes ["home","finance"] after
    /// removal, with insertAt 1. The result is
    /// ["home","automotive_reception","automotive_parts_stores","automotive_showroom_billing","sales","finance"].
    /// The list must be non-null.
    /// </summary>
    public static void Apply(List<string> menus, string activityCode)
    {
        if (!Applies(activityCode))
        {
            return;
        }

        // نسجّل القوائم العامة التي كانت ظاهرة قبل الإخفاء.
        var hadGenericSales = menus.Any(m => m.Equals("sales", StringComparison.OrdinalIgnoreCase));
        var hadGenericPurchasing = menus.Any(m => m.Equals("purchasing", StringComparison.OrdinalIgnoreCase));
        var hadGenericInventory = menus.Any(m => m.Equals("inventory", StringComparison.OrdinalIgnoreCase));
        var hadGenericPos = menus.Any(m => m.Equals("pos", StringComparison.OrdinalIgnoreCase));

        // إخفاء واجهة عامة لا تخدم النشاط الحيّ (يبقى الموديول في Core).
        menus.RemoveAll(m => HiddenGenericMenuSet.Contains(m));

        // The case-insensitive index of "finance" marks where the block starts; -1 means append at
        // the end.
        var insertAt = menus.FindIndex(m => m.Equals("finance", StringComparison.OrdinalIgnoreCase));
        if (insertAt < 0)
        {
            insertAt = menus.Count;
        }

        // Reception is added even when the list held none of the generic menus, unless it is
        // already present.
        if (!menus.Contains(ReceptionMenuId, StringComparer.OrdinalIgnoreCase))
        {
            menus.Insert(insertAt, ReceptionMenuId);
            // Advancing insertAt after each insert keeps the block in the fixed order reception,
            // procurement, stores, showroom billing, sales, service POS.
            insertAt++;
        }

        if (hadGenericPurchasing && !menus.Contains(PartsProcurementMenuId, StringComparer.OrdinalIgnoreCase))
        {
            menus.Insert(insertAt, PartsProcurementMenuId);
            insertAt++;
        }

        if (hadGenericInventory && !menus.Contains(PartsStoresMenuId, StringComparer.OrdinalIgnoreCase))
        {
            menus.Insert(insertAt, PartsStoresMenuId);
            insertAt++;
        }

        if (hadGenericSales && !menus.Contains(ShowroomBillingMenuId, StringComparer.OrdinalIgnoreCase))
        {
            menus.Insert(insertAt, ShowroomBillingMenuId);
            insertAt++;
        }

        // تُعاد قائمة المبيعات العامة بعد فرع المعرض.
        if (hadGenericSales && !menus.Contains("sales", StringComparer.OrdinalIgnoreCase))
        {
            // Net effect: generic sales is not dropped but moved from its original spot into this
            // block, after showroom billing.
            menus.Insert(insertAt, "sales");
            insertAt++;
        }

        if (hadGenericPos && !menus.Contains(ServicePosMenuId, StringComparer.OrdinalIgnoreCase))
        {
            // No increment is needed because nothing is inserted after service POS.
            menus.Insert(insertAt, ServicePosMenuId);
        }
    }
}
