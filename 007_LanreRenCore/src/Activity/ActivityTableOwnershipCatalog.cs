/*
 * Assigns each table name a layer, an owner domain and a shared flag from fixed lists and name
 * prefixes, and lists the table prefixes a given activity must not touch. Classify is the path
 * ActivityTableInventory uses for every table. Its checks run in a fixed order and the first match
 * wins, so moving a check changes results. ForbiddenForeignPrefixesFor and IsCommerceActivity
 * first resolve the activity code through ActivityTaxonomy, and the forbidden lists depend on the
 * hotel, bakery, POS and automotive capability checks.
 */
using LanreRen.Core.Automotive;
using LanreRen.Core.Bakery;
using LanreRen.Core.Hospitality;
using LanreRen.Core.Pos;

namespace LanreRen.Core.Activity;

/// <summary>
/// Table ownership for dedicated PMS assurance.
/// </summary>
public static class ActivityTableOwnershipCatalog
{
    public const string LayerCore = "Core";
    public const string LayerActivity = "Activity";
    public const string LayerIntegration = "Integration";
    public const string LayerCommerce = "Commerce";
    public const string LayerUnknown = "Unknown";

    public sealed record Row(
        string Table,
        string Layer,
        string? OwnerDomain,
        bool Shared,
        string Purpose);

    private static readonly HashSet<string> CoreTables = new(StringComparer.OrdinalIgnoreCase)
    {
        "tenants", "companies", "branches", "users", "roles", "role_grants", "permission_grants",
        "accounts", "journal_entries", "journal_lines", "fiscal_periods", "currencies", "taxes",
        "parties", "party_addresses", "party_contacts", "employees", "warehouses", "numbering_sequences",
        "schema_upgrade_runs", "doc_type_definitions", "workflow_definitions", "file_attachments",
        "field_policies", "navigation_pins", "learning_topics", "learning_user_progress",
        "learning_feedback", "learning_search_audit", "learning_screenshots", "package_entitlements",
        "i18n_languages", "i18n_entries", "price_lists", "price_list_items", "payment_terms",
        "cost_centers", "sales_territories", "cash_books", "fiscal_periods", "shell_settings",
        "schema_upgrades"
    };

    /// <summary>
    /// Checked in order with StartsWith, and the first hit wins; "realestate_" and "re_" both map
    /// to RealEstate.
    /// </summary>
    private static readonly (string Prefix, string Domain)[] ActivityPrefixes =
    [
        ("hotel_", "HotelPms"),
        ("health_", "Health"),
        ("automotive_", "Automotive"),
        ("bakery_", "Bakery"),
        ("project_", "Projects"),
        ("realestate_", "RealEstate"),
        ("re_", "RealEstate"),
        ("act_", "ActivityIsolated")
    ];

    /// <summary>
    /// Unlike activity prefixes, each entry also matches its exact name without the trailing
    /// underscore, so "stock" and "pos" classify as Commerce. "products" has no underscore, so it
    /// matches both "products" itself and any name starting with it.
    /// </summary>
    private static readonly (string Prefix, string Domain)[] CommercePrefixes =
    [
        ("commercial_", "Commerce"),
        ("products", "Commerce"),
        ("stock_", "Commerce"),
        ("pos_", "Commerce"),
        ("crm_", "CRM")
    ];

    public static Row Classify(string table)
    {
        // The name is lowercased before all checks, so the returned Table is lowercase even when
        // the input was not, and a null table throws here.
        var t = table.Trim().ToLowerInvariant();

        if (CoreTables.Contains(t))
            return new Row(t, LayerCore, LayerCore, Shared: true, "Shared ERP platform");

        // This check must come before the commerce prefix loop, because "commercial_invoices"
        // would otherwise match "commercial_" and land in Commerce instead of Integration.
        if (t is "invoices" or "invoice_lines" or "payments" or "commercial_invoices" or "commercial_invoice_lines"
            or "commercial_payments")
            return new Row(t, LayerIntegration, LayerCore, Shared: true, "Financial / commercial integration surface");

        // Activity prefixes are checked before commerce ones, so "hotel_pos_sales" is classified
        // as HotelPms, not Commerce.
        foreach (var (prefix, domain) in ActivityPrefixes)
        {
            if (t.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return new Row(t, LayerActivity, domain, Shared: false, $"{domain} operational data");
        }

        foreach (var (prefix, domain) in CommercePrefixes)
        {
            if (t.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ||
                t.Equals(prefix.TrimEnd('_'), StringComparison.OrdinalIgnoreCase))
                return new Row(t, LayerCommerce, domain, Shared: true, "Commerce domain — not hotel/health operational");
        }

        if (t is "orders" or "assets" or "crm_leads")
            return new Row(t, LayerIntegration, "LegacyShim", Shared: true,
                "Legacy vertical shim — forbidden for dedicated hotel PMS");

        // Anything left unmatched, such as "orders_archive", falls through to Unknown with no
        // owner.
        return new Row(t, LayerUnknown, null, Shared: false, "Unclassified — assign in isolation audit");
    }

    /// <summary>
    /// Compares the argument against domain names, not prefixes, and returns wildcard patterns:
    /// "RealEstate" gives "realestate_*" and "re_*". Commerce domains give an empty list because
    /// only activity prefixes are searched.
    /// </summary>
    public static IReadOnlyList<string> TablesForDomainPrefix(string domainPrefix)
    {
        var list = new List<string>();
        foreach (var (prefix, domain) in ActivityPrefixes)
        {
            if (domain.Equals(domainPrefix, StringComparison.OrdinalIgnoreCase))
                list.Add(prefix + "*");
        }
        return list;
    }

    public static IReadOnlyList<string> ForbiddenForeignPrefixesFor(string activityCode)
    {
        var code = ActivityTaxonomy.Resolve(activityCode).Code;
        // The first matching branch decides the result. Entries mix prefixes with whole table
        // names such as "orders", and an activity that matches no branch gets an empty list.
        if (HotelPmsCapability.IsDedicated(code))
            return ["crm_", "commercial_orders", "orders", "assets", "health_", "automotive_", "bakery_"];

        if (IsCommerceActivity(code))
            return ["hotel_", "health_"];

        if (string.Equals(code, "auto_dealer", StringComparison.OrdinalIgnoreCase))
            return ["hotel_", "health_pharmacy_"];

        if (string.Equals(code, "pharmacy", StringComparison.OrdinalIgnoreCase))
            return ["hotel_", "automotive_", "crm_leads"];

        if (BakeryIsolationCapability.IsDedicated(code))
            return ["hotel_", "health_"];

        if (PosIsolationCapability.IsDedicated(code))
            return ["hotel_", "health_", "bakery_"];

        if (AutomotiveIsolationCapability.IsDedicated(code))
            return ["hotel_", "health_", "bakery_", "pos_"];

        return [];
    }

    /// <summary>
    /// Returns true when the resolved node's category is commerce or its capability pack is trading
    /// or retail, all compared case-insensitively.
    /// </summary>
    public static bool IsCommerceActivity(string activityCode)
    {
        var node = ActivityTaxonomy.Resolve(activityCode);
        return string.Equals(node.Category, "commerce", StringComparison.OrdinalIgnoreCase)
               || string.Equals(node.CapabilityPack, "trading", StringComparison.OrdinalIgnoreCase)
               || string.Equals(node.CapabilityPack, "retail", StringComparison.OrdinalIgnoreCase);
    }
}
