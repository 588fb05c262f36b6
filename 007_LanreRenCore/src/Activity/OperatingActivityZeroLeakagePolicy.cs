namespace LanreRen.Core.Activity;

/// <summary>
/// Governance for fleet delivery: every DB table is either certified <c>activity_only</c> (zero leakage)
/// or shared with mandatory <c>activity_code</c> stamping.
/// </summary>
public static class OperatingActivityZeroLeakagePolicy
{
    /// <summary>Bump when registry rules or shared-table list change.</summary>
    public const string ProgramVersion = "2026-09-22-zero-leak-v1";

    /// <summary>
    /// Rows here must already carry <c>activity_code</c> (stamped at write or migration).
    /// </summary>
    public static readonly string[] SharedScopedTableNames =
    {
        "parties",
        "products",
        "projects",
        "commercial_invoices",
        "commercial_orders",
        "commercial_quotes",
        "commercial_payments",
        "commercial_deliveries",
        "commercial_material_requests",
        "stock_ledger",
        "file_attachments",
        "workflow_definitions",
    };

    /// <summary>
    /// Table names are trimmed and compared without regard to case. Null or blank names are never
    /// shared-scoped.
    /// </summary>
    public static bool IsSharedScopedTable(string? tableName)
        => !string.IsNullOrWhiteSpace(tableName)
           && SharedScopedTableNames.Contains(tableName.Trim(), StringComparer.OrdinalIgnoreCase);

    public static bool IsActivityRegistered(string? activityCode)
    {
        // Aliases are resolved first, so an alias counts as registered whenever its canonical code
        // is in the registry.
        var code = ActivityTaxonomy.Resolve(activityCode).Code;
        return ActivityPerCodeIsolationRegistry.Entries.Any(e =>
            string.Equals(e.Code, code, StringComparison.OrdinalIgnoreCase));
    }

    public static void AssertOfficialActivityRegistered(string? activityCode)
    {
        if (!IsActivityRegistered(activityCode))
        {
            throw new InvalidOperationException(
                $"Activity '{activityCode}' is not in ActivityPerCodeIsolationRegistry — " +
                "run tools/gen-activity-per-code-isolation-178.py before shipping.");
        }
    }
}
