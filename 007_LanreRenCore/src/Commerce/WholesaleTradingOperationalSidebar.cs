/*
 * Builds the wholesale trading desk sidebar for an activity profile. Navigation first checks that
 * the activity resolves to "trading", then turns each fixed desk into a menu item under
 * "commerce". Each desk uses its primary screen or, for a few screens, the first fallback the
 * profile allows; desks with no allowed screen are dropped. RequiredScreenIds lists the primary
 * screens only.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Commerce;

/// <summary>
/// Desk sidebar for wholesale trading: orders → ship → collect → returns → procure → monitor.
/// </summary>
public static class WholesaleTradingOperationalSidebar
{
    /// <summary>
    /// The code is resolved through the activity taxonomy first, so only its resolved code has to
    /// equal "trading", ignoring case.
    /// </summary>
    public static bool Applies(string? activityCode) =>
        string.Equals(ActivityTaxonomy.Resolve(activityCode).Code, "trading", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Each entry holds a desk id, its primary screen code, and Arabic and English labels; the
    /// array order is the menu order.
    /// </summary>
    private static readonly (string Id, string Primary, string LabelAr, string LabelEn)[] Desks =
    {
        ("desk-1", "CM-HUB", "لوحة تجارة الجملة", "Wholesale dashboard"),
        ("credit-customers", "SA-INV-L/O", "عملاء الجملة B2B", "Wholesale B2B customers"),
        ("credit-limits", "SA-INV-L/O", "حدود ائتمان الجملة", "Wholesale credit limits"),
        ("credit-increase", "SA-INV-L/O", "طلبات رفع حد الائتمان", "Credit increase requests"),
        ("credit-overlimit", "RP-ARAGE", "عملاء متجاوزو حد الجملة", "Over-limit wholesale customers"),
        ("credit-aging", "RP-AR", "أعمار ديون الجملة", "Wholesale AR aging"),
        ("price-rules", "SA-QT-L/O", "قواعد تسعير الجملة", "Wholesale price rules"),
        ("price-quotes", "SA-QT-L/O", "عروض أسعار الجملة", "Wholesale quotations"),
        ("sales-orders", "SA-SO-L/O", "أوامر بيع الجملة", "Wholesale sales orders"),
        ("sales-reserve", "ST-BAL", "حجز مخزون الجملة", "Wholesale stock reservation"),
        ("sales-pick", "SA-DL-L/O", "انتقاء موجات الجملة", "Wholesale picking waves"),
        ("dist-trips", "SA-DL-L/O", "رحلات توزيع الجملة", "Wholesale distribution trips"),
        ("dist-pod", "SA-DL-L/O", "إثبات تسليم الجملة", "Wholesale proof of delivery"),
        ("collect", "SA-PAY-L/O", "تحصيلات مندوبي الجملة", "Wholesale collector receipts"),
        ("collect-allocate", "SA-PAY-L/O", "تخصيص قبض الجملة", "Wholesale receipt allocation"),
        ("returns", "CM-TRACE-L/O", "طلبات مرتجع الجملة", "Wholesale return requests"),
        ("returns-inspect", "CM-TRACE-L/O", "فحص مرتجع الجملة", "Wholesale return inspection"),
        ("purchase-orders", "PU-PO-L/O", "أوامر شراء الجملة", "Wholesale purchase orders"),
        ("stock-balances", "ST-BAL", "أرصدة مستودعات الجملة", "Wholesale warehouse balances"),
        ("reports", "CM-RP-MRG", "تقارير جملة المعاينة", "Wholesale preview reports"),
        ("settings", "CM-DASH-STK", "سياسات تجارة الجملة", "Wholesale policies"),
    };

    /// <summary>
    /// It matches the 21 desk entries and is used only as the list's starting capacity.
    /// </summary>
    public const int DeskCount = 21;

    /// <summary>
    /// Several desks share a screen, so duplicates are removed without regard to case; fallback
    /// screens are not included.
    /// </summary>
    public static IEnumerable<string> RequiredScreenIds() =>
        Desks.Select(d => d.Primary).Distinct(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// For a trading profile that allows every primary screen, the result has 21 items; each desk
    /// without an allowed screen shortens the list by one.
    /// </summary>
    public static IReadOnlyList<NavigationItem> Navigation(ActivityProfile profile)
    {
        if (!Applies(profile.Code))
            return Array.Empty<NavigationItem>();

        var menuId = "commerce";
        var items = new List<NavigationItem>(DeskCount);

        foreach (var (id, primary, labelAr, labelEn) in Desks)
        {
            var screen = ResolveScreen(profile, primary);
            if (string.IsNullOrWhiteSpace(screen))
                continue;

            // The "trading__" prefix keeps the ids of these entries apart from other menus that
            // use the same desk ids.
            var entityId = $"trading__{id}";
            // The English label is passed twice, filling both the English slot and the one after
            // it.
            items.Add(new NavigationItem(entityId, menuId, screen, labelAr, labelEn, labelEn));
        }

        return items;
    }

    /// <summary>
    /// Candidates are tried in order and the first allowed one wins. For example, if "RP-AR" is not
    /// allowed but "RP-ARAGE" is, the aging desk opens "RP-ARAGE". Screens without a fallback list
    /// are tried alone.
    /// </summary>
    private static string? ResolveScreen(ActivityProfile profile, string primary)
    {
        var candidates = primary switch
        {
            "PU-PR-L/O" => new[] { "PU-PR-L/O", "PU-PO-L/O", "PU-MR-L/O", "PU-INV-L/O" },
            "RP-AR" => new[] { "RP-AR", "RP-ARAGE", "CM-DASH-PUR" },
            "RP-ARAGE" => new[] { "RP-ARAGE", "RP-AR", "CM-DASH-PUR" },
            _ => new[] { primary },
        };

        foreach (var candidate in candidates)
        {
            if (ActivityCatalog.AllowsScreen(profile, candidate))
                return candidate;
        }

        return null;
    }
}
