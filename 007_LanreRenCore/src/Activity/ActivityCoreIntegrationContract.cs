/*
 * Defines the Core tables an Activity must integrate with: all of a required set, plus at least
 * one operational table. MergeRequired builds a table list that meets this rule, and Validate
 * checks a given list against it. Both compare names case-insensitively and skip blank entries, so
 * a list built by MergeRequired passes Validate.
 */
namespace LanreRen.Core.Activity;

/// <summary>
/// Declarative hand-in between Activity provisioning and Core modules.
/// </summary>
public static class ActivityCoreIntegrationContract
{
    /// <summary>Core tables every Activity requires.</summary>
    public static readonly string[] RequiredCoreTables =
    [
        "companies", "branches", "parties", "users", "roles", "accounts", "journal_entries",
    ];

    /// <summary>At least one operational core table is expected.</summary>
    public static readonly string[] OptionalOperationalCoreAnyOf =
    [
        "products", "warehouses", "stock_entries", "stock_ledger", "invoices", "invoice_lines", "payments",
        "orders", "commercial_invoices", "commercial_orders", "commercial_payments",
    ];

    public static IReadOnlyList<string> MergeRequired(IEnumerable<string> declared)
    {
        // The set is case-insensitive, so "Users" and "users" collapse into one entry and the
        // first spelling added is kept.
        var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var t in RequiredCoreTables) set.Add(t);
        // A null declared list counts as empty. Blank names are skipped, and all other names are
        // trimmed before they are added.
        if (declared != null)
            foreach (var t in declared)
                if (!string.IsNullOrWhiteSpace(t)) set.Add(t.Trim());
        // When no operational table is present after merging, invoices and payments are added. A
        // declared ["orders"] adds nothing further.
        if (!OptionalOperationalCoreAnyOf.Any(set.Contains))
        {
            set.Add("invoices");
            set.Add("payments");
        }
        // Sorting case-insensitively makes the output order independent of the input order.
        return set.OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToArray();
    }

    public static (bool Ok, string Detail) Validate(IReadOnlyList<string> coreIntegrationTables)
    {
        // Names are not trimmed here, so " users " does not match "users".
        var set = new HashSet<string>(
            (coreIntegrationTables ?? Array.Empty<string>()).Where(t => !string.IsNullOrWhiteSpace(t)),
            StringComparer.OrdinalIgnoreCase);
        var missing = RequiredCoreTables.Where(t => !set.Contains(t)).ToArray();
        if (missing.Length > 0)
            return (false, "missing required Core: " + string.Join(",", missing));
        if (!OptionalOperationalCoreAnyOf.Any(set.Contains))
            return (false, "missing operational Core (products/stock/invoices/payments/orders…)");
        // The count covers all distinct tables. The seven required tables plus invoices and
        // payments give "Core OK (9 tables; required 7+ops)".
        return (true, $"Core OK ({set.Count} tables; required {RequiredCoreTables.Length}+ops)");
    }
}
