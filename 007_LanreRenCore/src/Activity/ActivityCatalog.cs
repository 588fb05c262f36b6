/*
 * Builds an ActivityProfile for an industry code from its taxonomy node and optional pack
 * capability strings. Resolve normalises those strings, sets entitlement-only flags aside, adds
 * the capabilities implied by the node's capability pack, and then derives the menu list, the home
 * master items and the action codes from whether "party.supplier" and "stock.product" are present.
 * The entitlement flags are merged back only after those lists are built, so they reach the
 * feature flags and the capability list but never add menus or actions. FeatureMatrix resolves
 * every taxonomy node this way to produce a summary table.
 */
using LanreRen.Core.Pos;

namespace LanreRen.Core.Activity;

/// <summary>Business activity = enterprise classification (industry).</summary>
public static class ActivityCatalog
{
    public const string MenuPurchasing = "purchasing";
    public const string MenuInventory = "inventory";

    /// <summary>Boolean entitlements are not physical pack ids.</summary>
    public static bool IsEntitlementOnly(string capability)
    {
        // A null capability becomes empty, which matches neither test and returns false.
        var c = (capability ?? string.Empty).Trim();
        return c.StartsWith("package.", StringComparison.OrdinalIgnoreCase)
            || c.Equals("pos.placeholder", StringComparison.OrdinalIgnoreCase);
    }

    public static ActivityProfile Resolve(ActivityNode node, IEnumerable<string>? packCapabilities = null) =>
        Resolve(node.Code, packCapabilities);

    public static ActivityProfile Resolve(string industryCode, IEnumerable<string>? packCapabilities = null)
    {
        var node = ActivityTaxonomy.Resolve(industryCode);
        // Strings are trimmed and lowercased and blanks are dropped, so " Stock.Product " and
        // "stock.product" collapse into one entry.
        var physical = new HashSet<string>(
            (packCapabilities ?? Array.Empty<string>())
                .Select(c => c.Trim().ToLowerInvariant())
                .Where(c => c.Length > 0),
            StringComparer.OrdinalIgnoreCase);
        // Entitlement flags are held apart here so they cannot switch on menus, screens or actions
        // below.
        var entitlementOnly = physical.Where(IsEntitlementOnly).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var physicalSet = physical.Where(c => !IsEntitlementOnly(c)).ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Implied capabilities are added even when no pack capabilities were passed, so a bare
        // industry code still gets suppliers and/or stock from its pack.
        foreach (var c in ImpliedCapabilities(node.CapabilityPack))
        {
            physicalSet.Add(c);
        }

        var menus = new List<string> { "file", "home", "sales", "finance", "projects", "reports", "admin", "tools", "help" };
        if (physicalSet.Contains("party.supplier"))
        {
            // Index 3 falls right after "sales" (file, home, sales), ahead of "finance".
            menus.Insert(3, MenuPurchasing);
        }

        if (physicalSet.Contains("stock.product"))
        {
            var financePos = menus.IndexOf("finance");
            // Inventory goes just before "finance", so with both capabilities the order is file,
            // home, sales, purchasing, inventory, finance; if "finance" were absent it would be
            // appended.
            menus.Insert(financePos < 0 ? menus.Count : financePos, MenuInventory);
        }

        var screens = new List<string>
        {
            "dash", "parties", "customers", "products", "org", "employees", "accounts", "tax", "currencies", "projects", "assets"
        };
        if (physicalSet.Contains("party.supplier"))
        {
            // Index 3 places "suppliers" right after "customers" (dash, parties, customers).
            screens.Insert(3, "suppliers");
        }

        if (physicalSet.Contains("stock.product"))
        {
            // "products" is always in this list, so "warehouses" lands directly after it.
            screens.Insert(screens.IndexOf("products") + 1, "warehouses");
        }

        var actions = new List<string>
        {
            "SH-LOGIN", "SH-LAUNCH", "SH-SEARCH", "SH-COMPANY", "SH-PRINT",
            "SA-INV-L", "SA-INV-C", "SA-INV-O", "SA-QT-L/O", "SA-SO-L/O", "SA-DL-L/O", "SA-PAY-L/O", "SA-LEAD-L/O", "SA-OPP-L/O",
            "FI-JE-L/O", "FI-TAX", "FI-PL", "FI-PT", "FI-PER", "FI-CC", "FI-BNK", "FI-REC",
            "RP-SSUM", "RP-SINV", "RP-SREG", "RP-AR", "RP-ARAGE", "RP-TB", "RP-GL", "RP-AREA",
            "MA-PARTY-L/O", "MA-ADDR", "MA-CONT", "MA-MASTERS",
            "AD-I18N", "AD-CO", "AD-PKG", "AD-MKT", "AD-PERM"
        };
        if (physicalSet.Contains("party.supplier"))
        {
            actions.AddRange(new[] { "PU-INV-L/O", "PU-MR-L/O", "PU-SQ-L/O", "PU-PO-L/O", "PU-PR-L/O", "PU-PAY-L/O", "RP-PREG", "RP-AP", "RP-APAGE" });
        }

        if (physicalSet.Contains("stock.product"))
        {
            actions.AddRange(new[] { "ST-ITM-L/O", "ST-WH-L/O", "ST-LED", "ST-SE-L/O", "ST-BAL" });
        }

        // Merging entitlements only now lets "pos.placeholder" and "package.*" flags affect the
        // features and the returned capabilities without altering the lists above.
        foreach (var c in entitlementOnly)
        {
            physicalSet.Add(c);
        }

        var features = new ActivityFeatureSet(
            Purchasing: physicalSet.Contains("party.supplier"),
            Inventory: physicalSet.Contains("stock.product"),
            PosPlaceholder: physicalSet.Contains("pos.placeholder"),
            SalesMode: "invoice",
            PurchaseMode: physicalSet.Contains("party.supplier") ? "purchase" : "disabled",
            InventoryMode: physicalSet.Contains("stock.product") ? "stock" : "disabled",
            PosLive: PosCapability.IsLive(node.Code, physicalSet, node.Category),
            PosKitchenLive: PosCapability.HasKitchenDisplay(node.Code, physicalSet, node.Category));

        // Capabilities are sorted alphabetically; the screen-id list is passed as HomeMasterItems,
        // and the action codes are passed as Screens, which is what AllowsScreen searches.
        return new ActivityProfile(
            Code: node.Code,
            NameAr: node.NameAr,
            NameEn: node.NameEn,
            Category: node.Category,
            Capabilities: physicalSet.OrderBy(c => c).ToArray(),
            Menus: menus,
            HomeMasterItems: screens,
            Screens: actions,
            Kind: node.Kind,
            Parent: node.Parent,
            CapabilityPack: node.CapabilityPack,
            LivePack: node.LivePack,
            Features: features);
    }

    /// <summary>
    /// Case-insensitive, so "Inventory" matches "inventory".
    /// </summary>
    public static bool AllowsMenu(ActivityProfile profile, string menuId) =>
        profile.Menus.Contains(menuId, StringComparer.OrdinalIgnoreCase);

    public static bool AllowsScreen(ActivityProfile profile, string screenId) =>
        profile.Screens.Contains(screenId, StringComparer.OrdinalIgnoreCase);

    // Suggested modules used by command-search / activity hints (not a menu tree).
    public static IReadOnlyList<string> SearchHints(ActivityProfile profile) => profile.Category switch
    {
        "health" => new[] { "products", "customers", "invoices", "stock" },
        "food" or "commerce" => new[] { "invoices", "products", "customers", "stock" },
        "industry" or "agriculture" or "logistics" => new[] { "products", "purchase-invoices", "stock", "invoices" },
        _ => new[] { "invoices", "customers", "parties", "journals" }
    };

    /// <summary>
    /// Each node is resolved with no pack capabilities, so only implied capabilities count; since
    /// no pack implies "pos.placeholder", pos is always "disabled" in this table.
    /// </summary>
    public static object FeatureMatrix() =>
        ActivityTaxonomy.All()
            .OrderBy(n => n.Category)
            .ThenBy(n => n.Code)
            .Select(node =>
            {
                // maxUsers and the "pack" values below are fixed for every row.
                var profile = Resolve(node.Code);
                return new
                {
                    node.Code,
                    node.NameAr,
                    node.NameEn,
                    node.Kind,
                    node.Category,
                    node.Parent,
                    node.CapabilityPack,
                    node.LivePack,
                    purchase = profile.Features.Purchasing ? "required" : "disabled",
                    stock = profile.Features.Inventory ? "required" : "disabled",
                    pos = profile.Features.PosPlaceholder ? "optional" : "disabled",
                    dashboard = "pack",
                    reports = "pack",
                    printTemplate = "pack",
                    localForms = "pack",
                    importProfile = "pack",
                    maxUsers = 0
                };
            })
            .ToArray();

    /// <summary>
    /// Any pack other than "trading" or "retail" gets customers and suppliers but no stock, so for
    /// example an unknown pack enables purchasing and leaves inventory disabled.
    /// </summary>
    private static IEnumerable<string> ImpliedCapabilities(string pack) => pack switch
    {
        "trading" => new[] { "party.customer", "party.supplier", "stock.product" },
        "retail" => new[] { "party.customer", "stock.product" },
        _ => new[] { "party.customer", "party.supplier" }
    };
}

/// <summary>
/// Taxonomy entry read by Resolve and FeatureMatrix; its CapabilityPack selects the implied
/// capabilities, and its Code and Category are passed to the POS checks.
/// </summary>
public sealed record ActivityNode(
    string Code,
    string NameAr,
    string NameEn,
    string Kind,
    string Category,
    string Parent,
    string CapabilityPack,
    bool LivePack);
