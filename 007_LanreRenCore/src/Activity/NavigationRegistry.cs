using LanreRen.Core.Localization;
using LanreRen.Core.Pos;

namespace LanreRen.Core.Activity;

/// <summary>
/// Canonical navigation items (AR/EN labels, screen ids): one item per Core screen the activity
/// catalog can grant, labelled from the I18n menu catalog, plus the point of sale desks. An item
/// is visible to a profile when the profile holds its menu; whether its screen is granted is a
/// separate check (ActivityCatalog.AllowsScreen). Payables reports sit under purchasing, the menu
/// that comes with the screens they open.
/// </summary>
public static class NavigationRegistry
{
    /// <summary>
    /// Item id, menu id, screen id and the I18nCatalog key that holds its Arabic and English label.
    /// Ids are what pins and help topics store, so they must never change.
    /// </summary>
    private static readonly (string Id, string MenuId, string ScreenId, string LabelKey)[] CoreItems =
    {
        ("dash", "home", "SH-LAUNCH", "menu.dashboard"),
        ("parties", "home", "MA-PARTY-L/O", "menu.parties"),
        ("customers", "home", "MA-PARTY-L/O", "menu.customers"),
        ("products", "home", "MA-MASTERS", "menu.products"),
        ("org", "home", "AD-CO", "menu.org"),
        ("employees", "home", "MA-MASTERS", "nav.employees"),
        ("accounts", "home", "MA-MASTERS", "menu.coa"),
        ("tax", "home", "FI-TAX", "menu.tax"),
        ("currencies", "home", "MA-MASTERS", "menu.currencies"),
        ("units", "home", "MA-MASTERS", "menu.units"),
        ("assets", "home", "MA-MASTERS", "menu.assets"),
        ("projects", "projects", "MA-MASTERS", "menu.projects"),

        ("leads", "sales", "SA-LEAD-L/O", "menu.leads"),
        ("opportunities", "sales", "SA-OPP-L/O", "menu.opportunities"),
        ("quotes", "sales", "SA-QT-L/O", "menu.quotes"),
        ("orders", "sales", "SA-SO-L/O", "menu.salesOrders"),
        ("deliveries", "sales", "SA-DL-L/O", "menu.deliveries"),
        ("invoices", "sales", "SA-INV-L", "menu.salesInvoices"),
        ("credit-notes", "sales", "SA-INV-C", "menu.creditNote"),
        ("payments", "sales", "SA-PAY-L/O", "menu.receiveVouchers"),

        ("suppliers", "purchasing", "MA-PARTY-L/O", "menu.suppliers"),
        ("requests", "purchasing", "PU-MR-L/O", "menu.materialRequest"),
        ("supplier-quotes", "purchasing", "PU-SQ-L/O", "menu.supplierQuotes"),
        ("purchase-orders", "purchasing", "PU-PO-L/O", "menu.purchaseOrders"),
        ("receipts", "purchasing", "PU-PR-L/O", "menu.receipts"),
        ("purchase-invoices", "purchasing", "PU-INV-L/O", "menu.purchaseInvoices"),
        ("pay-vouchers", "purchasing", "PU-PAY-L/O", "menu.payVouchers"),

        ("warehouses", "inventory", "ST-WH-L/O", "menu.warehouses"),
        ("stock", "inventory", "ST-SE-L/O", "menu.group.stockMoves"),
        ("transfer", "inventory", "ST-SE-L/O", "menu.stockTransfer"),
        ("balances", "inventory", "ST-BAL", "menu.stockBalances"),
        ("stock-ledger", "inventory", "ST-LED", "menu.stockLedger"),

        ("journals", "finance", "FI-JE-L/O", "menu.journals"),
        ("pricelists", "finance", "FI-PL", "menu.pricelists"),
        ("payterms", "finance", "FI-PT", "menu.payterms"),
        ("periods", "finance", "FI-PER", "menu.periods"),
        ("costcenters", "finance", "FI-CC", "menu.costcenters"),
        ("banks", "finance", "FI-BNK", "menu.banks"),
        ("reconcile", "finance", "FI-REC", "menu.reconcile"),

        ("summary", "reports", "RP-SSUM", "menu.rpt.salesSummary"),
        ("sales-invoice-register", "reports", "RP-SINV", "menu.rpt.salesInvoices"),
        ("sales-register", "reports", "RP-SREG", "menu.rpt.salesRegister"),
        ("ar", "reports", "RP-AR", "menu.rpt.ar"),
        ("ar-ageing", "reports", "RP-ARAGE", "menu.rpt.arage"),
        ("trial", "reports", "RP-TB", "menu.trial"),
        ("gl", "reports", "RP-GL", "menu.rpt.gl"),
        ("territories", "reports", "RP-AREA", "menu.territories"),
        ("purchase-register", "purchasing", "RP-PREG", "menu.rpt.purchaseInvoices"),
        ("ap", "purchasing", "RP-AP", "menu.rpt.ap"),
        ("ap-ageing", "purchasing", "RP-APAGE", "menu.rpt.apage"),

        ("languages", "admin", "AD-I18N", "menu.languages"),
        ("packages", "admin", "AD-PKG", "menu.packages"),
        ("marketplace", "admin", "AD-MKT", "menu.marketplace"),
        ("users", "admin", "AD-PERM", "menu.users"),
        ("roles", "admin", "AD-PERM", "menu.roles"),
        ("fields", "admin", "AD-PERM", "menu.fields"),
    };

    /// <summary>
    /// Point of sale desks; tables and kitchen apply only where kitchen mode is live.
    /// </summary>
    private static readonly NavigationItem[] PosItems =
    {
        new("pos", "pos", "POS-MAIN", "نقطة البيع", "Point of sale", "pos"),
        new("pos-shift", "pos", "POS-SHIFT", "الوردية", "Cashier shift", "pos shift"),
        new("pos-settings", "pos", "POS-SETTINGS", "إعدادات نقطة البيع", "POS settings", "pos settings"),
        new("pos-tables", "pos", "POS-TABLES", "الطاولات", "Tables", "pos tables"),
        new("pos-kitchen", "pos", "POS-KDS", "شاشة المطبخ", "Kitchen display", "pos kitchen kds"),
    };

    private static readonly Lazy<IReadOnlyList<NavigationItem>> AllItems = new(BuildAll);

    private static readonly Lazy<HashSet<string>> KnownScreens = new(BuildKnownScreens);

    /// <summary>Every canonical item, in registry order.</summary>
    public static IReadOnlyList<NavigationItem> All => AllItems.Value;

    /// <summary>
    /// Looks an item up by id, ignoring case; unknown or blank ids give null.
    /// </summary>
    public static NavigationItem? Find(string? itemId)
    {
        if (string.IsNullOrWhiteSpace(itemId))
            return null;
        var id = itemId.Trim();
        return AllItems.Value.FirstOrDefault(i => i.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>An item is visible when the profile holds its menu (ignoring case).</summary>
    public static bool Visible(ActivityProfile profile, NavigationItem item) =>
        ActivityCatalog.AllowsMenu(profile, item.MenuId);

    /// <summary>
    /// Items visible to the profile, in registry order, worded for the activity (customers,
    /// products and suppliers take the activity lexicon).
    /// </summary>
    public static IReadOnlyList<NavigationItem> For(ActivityProfile profile)
    {
        var lexicon = ActivityGlossary.For(profile.Code);
        return AllItems.Value
            .Where(i => Visible(profile, i))
            .Select(i => ActivityGlossary.Relabel(i, lexicon))
            .ToArray();
    }

    /// <summary>
    /// Items of For(profile) matching the query: each word of two or more characters that occurs
    /// in the id, a label or the keywords counts once; items are ranked by matched words, ties
    /// keep registry order. A blank query returns every visible item.
    /// </summary>
    public static IReadOnlyList<NavigationItem> Search(ActivityProfile profile, string? query)
    {
        var items = For(profile);
        var terms = (query ?? string.Empty)
            .ToLowerInvariant()
            .Split(new[] { ' ', '\t', '\r', '\n', ',', '.', '،', '؟', '?', '!', ':', ';', '(', ')', '«', '»', '"' },
                StringSplitOptions.RemoveEmptyEntries)
            .Where(t => t.Length >= 2)
            .Distinct(StringComparer.Ordinal)
            .ToArray();
        if (terms.Length == 0)
            return items;

        return items
            .Select((item, index) =>
            {
                var text = $"{item.Id} {item.LabelAr} {item.LabelEn} {item.Keywords}".ToLowerInvariant();
                return new { item, index, score = terms.Count(t => text.Contains(t, StringComparison.Ordinal)) };
            })
            .Where(x => x.score > 0)
            .OrderByDescending(x => x.score)
            .ThenBy(x => x.index)
            .Select(x => x.item)
            .ToArray();
    }

    /// <summary>
    /// True for a blank screen id or one that no activity can be granted: not a Core catalog
    /// screen and not a point of sale screen.
    /// </summary>
    public static bool InventedScreen(string? screenId) =>
        string.IsNullOrWhiteSpace(screenId) || !KnownScreens.Value.Contains(screenId.Trim());

    private static IReadOnlyList<NavigationItem> BuildAll()
    {
        var items = new List<NavigationItem>(CoreItems.Length + PosItems.Length);
        foreach (var (id, menuId, screenId, labelKey) in CoreItems)
        {
            // A key missing from the catalog falls back to the item id so the label is never empty.
            var ar = I18nCatalog.Arabic.TryGetValue(labelKey, out var a) ? a : id;
            var en = I18nCatalog.English.TryGetValue(labelKey, out var e) ? e : id;
            items.Add(new NavigationItem(id, menuId, screenId, ar, en, $"{id.Replace('-', ' ')} {en.ToLowerInvariant()}"));
        }

        items.AddRange(PosItems);
        return items;
    }

    private static HashSet<string> BuildKnownScreens()
    {
        // The trading pack carries both the supplier and the stock capability, so its profile
        // holds every screen the catalog can grant.
        var known = new HashSet<string>(ActivityCatalog.Resolve("trading").Screens, StringComparer.OrdinalIgnoreCase);
        known.UnionWith(PosCapability.Screens);
        return known;
    }
}
