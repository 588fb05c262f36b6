using LanreRen.Core.Activity;

namespace LanreRen.Core.Commerce;

/// <summary>
/// Desk sidebar for the retail store: open day → sell → return → close, then replenish, move and
/// count stock, then merchandising. Desk ids are the retail desks of the isolated transaction
/// manifest.
/// </summary>
public static class RetailOperationalSidebar
{
    /// <summary>
    /// The activity code is resolved through the taxonomy first, so aliases that resolve to
    /// "retail" also apply.
    /// </summary>
    public static bool Applies(string? activityCode) =>
        string.Equals(ActivityTaxonomy.Resolve(activityCode).Code, "retail", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Order here is the sidebar order. Id forms the navigation entity id and Primary is the
    /// preferred screen. Several desks share one screen.
    /// </summary>
    private static readonly (string Id, string Primary, string LabelAr, string LabelEn)[] Desks =
    {
        ("retail_store", "CM-HUB", "لوحة متجر التجزئة", "Retail store dashboard"),
        ("day_open", "POS-SHIFT", "فتح اليوم", "Day open"),
        ("pos_handoff", "POS-MAIN", "تسليم نقطة البيع", "POS handoff"),
        ("retail_order", "SA-SO-L/O", "طلبات التجزئة", "Retail orders"),
        ("store_quote", "SA-QT-L/O", "عروض أسعار المتجر", "Store quotations"),
        ("return_desk", "SA-INV-C", "مكتب المرتجعات", "Returns desk"),
        ("collection", "SA-PAY-L/O", "تحصيلات المتجر", "Store collections"),
        ("till_reconcile", "POS-SHIFT", "إقرار الصندوق", "Till reconcile"),
        ("day_close", "POS-SHIFT", "إغلاق اليوم (Z)", "Day close (Z)"),
        ("retail_price", "FI-PL", "أسعار التجزئة", "Retail prices"),
        ("promotion", "FI-PL", "العروض الترويجية", "Promotions"),
        ("markdown", "FI-PL", "تخفيضات الأسعار", "Markdowns"),
        ("gift_card", "SA-PAY-L/O", "بطاقات الهدايا", "Gift cards"),
        ("loyalty_program", "MA-PARTY-L/O", "برنامج الولاء", "Loyalty program"),
        ("shopper_profile", "MA-PARTY-L/O", "ملفات المتسوقين", "Shopper profiles"),
        ("retail_po", "PU-PO-L/O", "أوامر شراء المتجر", "Store purchase orders"),
        ("asn_receive", "PU-PR-L/O", "استلام الشحنات المعلنة", "ASN receiving"),
        ("putaway", "ST-SE-L/O", "التخزين على الرفوف", "Putaway"),
        ("replenishment", "ST-BAL", "إعادة تزويد الرفوف", "Replenishment"),
        ("store_transfer", "ST-SE-L/O", "تحويلات بين الفروع", "Store transfers"),
        ("stock_by_store", "ST-BAL", "مخزون المتجر", "Stock by store"),
        ("stock_reservation", "ST-BAL", "حجز المخزون", "Stock reservation"),
        ("pick_list", "SA-DL-L/O", "قوائم الانتقاء", "Pick lists"),
        ("ship_confirm", "SA-DL-L/O", "تأكيد الشحن", "Ship confirmation"),
        ("cycle_count", "ST-SE-L/O", "الجرد الدوري", "Cycle count"),
        ("shrink_adjust", "ST-SE-L/O", "تسوية الفاقد", "Shrink adjustment"),
        ("barcode_plu", "ST-ITM-L/O", "الباركود وأكواد الوزن", "Barcodes & PLU"),
        ("label_center", "ST-ITM-L/O", "مركز الملصقات", "Label center"),
        ("matrix_sku", "ST-ITM-L/O", "مصفوفة الأصناف", "SKU matrix"),
        ("assortment_plan", "ST-ITM-L/O", "تخطيط التشكيلة", "Assortment plan"),
        ("store_calendar", "RP-SSUM", "تقويم المتجر", "Store calendar"),
    };

    /// <summary>
    /// Kept equal to the Desks length; used only as the list capacity.
    /// </summary>
    public const int DeskCount = 31;

    /// <summary>
    /// Distinct, so desks sharing a screen contribute it once.
    /// </summary>
    public static IEnumerable<string> RequiredScreenIds() =>
        Desks.Select(d => d.Primary).Distinct(StringComparer.OrdinalIgnoreCase);

    public static IReadOnlyList<NavigationItem> Navigation(ActivityProfile profile)
    {
        if (!Applies(profile.Code))
            return Array.Empty<NavigationItem>();

        var menuId = "commerce";
        var items = new List<NavigationItem>(DeskCount);

        foreach (var (id, primary, labelAr, labelEn) in Desks)
        {
            // Desks whose screen, and every fallback, is not allowed for the profile are left out.
            var screen = ResolveScreen(profile, primary);
            if (string.IsNullOrWhiteSpace(screen))
                continue;

            items.Add(new NavigationItem($"retail__{id}", menuId, screen, labelAr, labelEn, labelEn));
        }

        return items;
    }

    private static string? ResolveScreen(ActivityProfile profile, string primary)
    {
        // Register, shift and purchasing screens fall back to the sales, stock and finance screens
        // a retail profile without POS or purchasing still has.
        var candidates = primary switch
        {
            "CM-HUB" => new[] { "CM-HUB", "RP-SSUM" },
            "POS-MAIN" => new[] { "POS-MAIN", "SA-INV-L" },
            "POS-SHIFT" => new[] { "POS-SHIFT", "FI-REC", "SA-PAY-L/O" },
            "SA-INV-C" => new[] { "SA-INV-C", "SA-INV-L" },
            "PU-PO-L/O" => new[] { "PU-PO-L/O", "ST-SE-L/O" },
            "PU-PR-L/O" => new[] { "PU-PR-L/O", "ST-SE-L/O" },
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
