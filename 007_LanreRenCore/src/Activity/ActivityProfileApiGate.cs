/*
 * Decides whether an activity profile may call a v1 API path. RequiredMenuForPath maps a path to a
 * menu id through the first matching prefix in MenuRules. MenuEntitled then applies per-family
 * rules, mostly by passing the profile's menus to OperationalShellApiEntitlements.
 * ProfileAllowsPath is the normal gate, and it blocks commerce-dedicated profiles from the generic
 * sales routes first. ProfileAllowsPathStrict always admits pack-native routes. For strict-shell
 * profiles it also denies generic operational paths that have no menu rule.
 */
namespace LanreRen.Core.Activity;

/// <summary>Entitlement ↔ API route alignment.</summary>
public static class ActivityProfileApiGate
{
    /// <summary>Maps API path prefix → required activity menu id.</summary>
    public static readonly RouteRule[] MenuRules =
    [
        new("/v1/projects", "projects"),
        new("/v1/assets", "assets"),
        new("/v1/products", "inventory"),
        new("/v1/item-categories", "inventory"),
        new("/v1/warehouses", "inventory"),
        new("/v1/stock", "inventory"),
        new("/v1/sales-invoices", "sales"),
        new("/v1/quotations", "sales"),
        new("/v1/sales-orders", "sales"),
        new("/v1/deliveries", "sales"),
        new("/v1/leads", "sales"),
        new("/v1/opportunities", "sales"),
        new("/v1/purchase-invoices", "purchasing"),
        new("/v1/purchase-orders", "purchasing"),
        new("/v1/purchase-receipts", "purchasing"),
        new("/v1/material-requests", "purchasing"),
        new("/v1/purchase-quotes", "purchasing"),
        new("/v1/pos", "pos"),
        new("/v1/employees", "employees"),
        new("/v1/hr/", "employees"),
        new("/v1/parties", "parties"),
        new("/v1/invoices", "sales"),
        new("/v1/commercial-orders", "sales"),
        new("/v1/commercial-quotes", "sales"),
        new("/v1/commercial-deliveries", "sales"),
        new("/v1/stock-entries", "inventory"),
        new("/v1/stock/", "inventory"),
    ];

    /// <summary>Returns required menu for <paramref name="path"/>, or null when not menu-gated.</summary>
    public static string? RequiredMenuForPath(string path)
    {
        // Empty or whitespace paths carry no menu requirement, so callers treat them as ungated.
        if (string.IsNullOrWhiteSpace(path))
            return null;

        // Backslashes become forward slashes so that Windows-style paths still match the '/'-based
        // prefixes.
        var p = path.Replace('\\', '/');
        // The first matching rule wins, so order matters: "/v1/stock-entries/5" matches the
        // earlier "/v1/stock" rule and yields "inventory" before the later entries are reached.
        foreach (var rule in MenuRules)
        {
            // Matching is a case-insensitive prefix test, so "/V1/Projects/3" maps to "projects".
            if (p.StartsWith(rule.PathPrefix, StringComparison.OrdinalIgnoreCase))
                return rule.RequiredMenu;
        }

        return null;
    }

    /// <summary>Profile allows API call (entitlement + optional commerce narrowing).</summary>
    public static bool ProfileAllowsPath(ActivityProfile profile, string path)
    {
        // A commerce-dedicated profile is refused "/v1/sales-invoices" and "/v1/sales-orders"
        // before any menu check, even if its menus would entitle sales.
        if (IsCommerceBlockedGenericSalesPath(profile, path))
            return false;

        var required = RequiredMenuForPath(path);
        // A path that no rule maps, such as "/v1/reports", passes this gate.
        if (required is null)
            return true;

        return MenuEntitled(profile, path, required);
    }

    private static bool IsCommerceBlockedGenericSalesPath(ActivityProfile profile, string path)
    {
        // Only profiles whose code TradingCommerceCapability reports as dedicated are narrowed;
        // every other profile passes through.
        if (string.IsNullOrWhiteSpace(path)
            || !LanreRen.Core.Commerce.TradingCommerceCapability.IsDedicated(profile.Code))
            return false;

        var p = path.Replace('\\', '/');
        return p.StartsWith("/v1/sales-invoices", StringComparison.OrdinalIgnoreCase)
            || p.StartsWith("/v1/sales-orders", StringComparison.OrdinalIgnoreCase);
    }

    private static bool MenuEntitled(ActivityProfile profile, string path, string menu)
    {
        // A profile whose normalized code is "billing" is entitled to the product, stock, pos and
        // invoice families without any menu check. This must run before the invoice branch below,
        // or billing would fall under EntitlesInvoiceApi.
        if (string.Equals(ActivityTaxonomy.Normalize(profile.Code), "billing", StringComparison.OrdinalIgnoreCase))
        {
            if (path.StartsWith("/v1/products", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/v1/item-categories", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/v1/warehouses", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/v1/stock", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/v1/pos", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/v1/invoices", StringComparison.OrdinalIgnoreCase))
                return true;
        }

        // Invoices use their own entitlement test on the menu list rather than the generic "sales"
        // menu test.
        if (path.StartsWith("/v1/invoices", StringComparison.OrdinalIgnoreCase))
            return OperationalShellApiEntitlements.EntitlesInvoiceApi(profile.Menus);

        // The "/v1/sales-" prefix covers sales-invoices and sales-orders together. All commercial
        // and sales document paths are judged against the "sales" menu, whatever menu the caller
        // passed.
        if (path.StartsWith("/v1/commercial-orders", StringComparison.OrdinalIgnoreCase)
            || path.StartsWith("/v1/commercial-quotes", StringComparison.OrdinalIgnoreCase)
            || path.StartsWith("/v1/commercial-deliveries", StringComparison.OrdinalIgnoreCase)
            || path.StartsWith("/v1/sales-", StringComparison.OrdinalIgnoreCase)
            || path.StartsWith("/v1/quotations", StringComparison.OrdinalIgnoreCase)
            || path.StartsWith("/v1/deliveries", StringComparison.OrdinalIgnoreCase))
            return OperationalShellApiEntitlements.EntitlesCommercialMenu(profile.Menus, "sales");

        // "/v1/purchase-" covers the purchase invoice, order, receipt and quote routes with one
        // test.
        if (path.StartsWith("/v1/purchase-", StringComparison.OrdinalIgnoreCase)
            || path.StartsWith("/v1/material-requests", StringComparison.OrdinalIgnoreCase))
            return OperationalShellApiEntitlements.EntitlesCommercialMenu(profile.Menus, "purchasing");

        if (path.StartsWith("/v1/stock", StringComparison.OrdinalIgnoreCase)
            || path.StartsWith("/v1/stock-entries", StringComparison.OrdinalIgnoreCase)
            || path.StartsWith("/v1/products", StringComparison.OrdinalIgnoreCase)
            || path.StartsWith("/v1/item-categories", StringComparison.OrdinalIgnoreCase)
            || path.StartsWith("/v1/warehouses", StringComparison.OrdinalIgnoreCase))
            return OperationalShellApiEntitlements.EntitlesCommercialMenu(profile.Menus, "inventory");

        if (path.StartsWith("/v1/pos", StringComparison.OrdinalIgnoreCase))
            return OperationalShellApiEntitlements.EntitlesCommercialMenu(profile.Menus, "pos");

        // Parties are allowed for every profile except those FinanceGroupCapability reports as
        // dedicated, so menus play no part here.
        if (menu.Equals("parties", StringComparison.OrdinalIgnoreCase)
            || path.StartsWith("/v1/parties", StringComparison.OrdinalIgnoreCase))
        {
            return !LanreRen.Core.Finance.FinanceGroupCapability.IsDedicated(profile.Code);
        }

        // The projects entitlement comes from the profile code through ProjectsMenuCapability, not
        // from its menus.
        if (menu.Equals("projects", StringComparison.OrdinalIgnoreCase))
            return ProjectsMenuCapability.IsLive(profile.Code);

        // The employees menu, which also covers "/v1/hr/", is granted to every profile.
        if (menu.Equals("employees", StringComparison.OrdinalIgnoreCase))
            return true;

        // Any remaining menu, for example "assets" or "sales" for "/v1/leads", is checked directly
        // against the profile's menus.
        return OperationalShellApiEntitlements.EntitlesCommercialMenu(profile.Menus, menu);
    }

    /// <summary>
    /// API route → package operational surface (pack-native v1 routes).
    /// </summary>
    private static readonly string[] PackApiPrefixes =
    [
        "/v1/activity-dedicated/",
        "/v1/activity-isolated/",
        "/v1/finance-suite/",
        "/v1/bakery",
        "/v1/automotive",
        "/v1/hospitality",
        "/v1/clinic",
        "/v1/commerce",
        "/v1/services",
        "/v1/education",
        "/v1/realestate",
        "/v1/accounting-firm",
        "/v1/activity/",
    ];

    /// <summary>Generic operational API families — may 404/402 on pack-isolated minds until pack parity.</summary>
    private static readonly string[] GenericOperationalPrefixes =
    [
        "/v1/parties",
        "/v1/products",
        "/v1/item-categories",
        "/v1/warehouses",
        "/v1/stock",
        "/v1/stock-entries",
        "/v1/projects",
        "/v1/assets",
        "/v1/invoices",
        "/v1/sales-",
        "/v1/quotations",
        "/v1/deliveries",
        "/v1/leads",
        "/v1/opportunities",
        "/v1/purchase-",
        "/v1/material-requests",
        "/v1/pos",
        "/v1/employees",
        "/v1/hr/",
    ];

    /// <summary>Pack-native API route (v1 dedicated surface), not a generic reused prefix.</summary>
    public static bool IsPackNativeApiPath(string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return false;

        var normalized = path.Replace('\\', '/');
        // Prefixes are tested case-insensitively, so "/v1/Clinic/visits" counts as pack-native.
        return PackApiPrefixes.Any(p =>
            normalized.StartsWith(p, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Generic operational family (parties/products/stock/invoice/purchase/sales/pos/…).</summary>
    public static bool IsGenericOperationalApiPath(string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return false;

        var normalized = path.Replace('\\', '/');
        // Any menu-gated path counts as generic. The prefix list below adds paths with no menu
        // rule, for example "/v1/sales-returns", which matches "/v1/sales-".
        if (RequiredMenuForPath(normalized) is { } menuGated)
            return true;

        return GenericOperationalPrefixes.Any(p =>
            normalized.StartsWith(p, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Strict pack-isolated gate: only declared horizontal shells and pack-native v1 routes.
    /// Speciality minds must not reuse generic operational APIs; unmapped generic paths deny.
    /// </summary>
    public static bool ProfileAllowsPathStrict(ActivityProfile profile, string? path)
    {
        // Unlike IsGenericOperationalApiPath, an empty path is allowed here.
        if (string.IsNullOrWhiteSpace(path))
            return true;

        // Pack-native routes are allowed for every profile, before any shell or menu check.
        if (IsPackNativeApiPath(path))
            return true;

        // Profiles without a strict horizontal shell fall back to the normal gate, which includes
        // the commerce narrowing.
        if (!ActivityDedicatedShellIsolation.RequiresStrictHorizontalShell(profile.Code))
            return ProfileAllowsPath(profile, path);

        // For strict-shell profiles, a menu-gated path goes straight to MenuEntitled.
        if (RequiredMenuForPath(path) is { } requiredMenu)
            return MenuEntitled(profile, path, requiredMenu);

        // An unmapped path is denied when it belongs to a generic family: "/v1/sales-returns" is
        // refused, while "/v1/reports" is allowed.
        return !IsGenericOperationalApiPath(path);
    }

    /// <summary>
    /// PathPrefix is compared case-insensitively as a prefix. RequiredMenu is the menu id returned
    /// for the first rule that matches.
    /// </summary>
    public sealed record RouteRule(string PathPrefix, string RequiredMenu);
}
