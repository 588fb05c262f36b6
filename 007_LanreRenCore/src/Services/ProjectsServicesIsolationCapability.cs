/*
 * Decides whether an activity belongs to the projects and services domain and lists the tables
 * that domain owns, integrates with, or must not use as an operational source.
 */
using LanreRen.Core.Activity;
using LanreRen.Core.RealEstate;

namespace LanreRen.Core.Services;

/// <summary>
/// Projects &amp; services domain isolation: only native project_* tables are treated as this domain's
/// operational source. Retail/ERP <c>orders</c>, CRM, cash/bank (<c>invoices</c>, <c>payments</c>) and HR
/// (<c>employees</c>) are upstream contracts — never mixed with hotel, hospital, or automotive ops rows.
/// </summary>
public static class ProjectsServicesIsolationCapability
{
    private static readonly HashSet<string> PilotCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "services",
        "construction",
    };

    public static readonly string[] OwnedTableNames =
    [
        "projects",
        "project_wbs_nodes",
        "project_parties",
        "project_budget_lines",
        "project_timesheets",
        "project_risks",
        "project_issues",
        "project_change_orders",
        "project_progress_certificates",
        "project_progress_certificate_lines",
        "project_progress_certificate_deductions",
        "project_evm_snapshots",
        "project_commitments",
        "project_custody",
        "project_contract_guarantees",
    ];

    public static readonly string[] CoreIntegrationTables =
    [
        "parties", "invoices", "payments", "employees", "orders", "crm_leads",
    ];

    public static readonly string[] ForbiddenOperationalSources =
    [
        "hotel_reservations", "hotel_folios", "health_encounters", "automotive_vehicles",
    ];

    public static bool IsDedicated(string? activityCode)
    {
        // Blank codes return false without a taxonomy lookup.
        if (string.IsNullOrWhiteSpace(activityCode))
            return false;

        var node = ActivityTaxonomy.Resolve(activityCode);
        // Real-estate codes are excluded first unless they are pilot codes, so "services" or
        // "construction" still qualify even if real estate also claims them.
        if (RealEstateIsolationCapability.IsDedicated(node.Code) && !PilotCodes.Contains(node.Code))
            return false;

        if (PilotCodes.Contains(node.Code))
            return true;

        // Construction-family codes qualify whatever their category.
        if (ActivityOperationalBlueprint.IsConstructionFamily(node.Code))
            return true;

        // Remaining codes qualify by a "services" category, except the accounting firm code, which
        // is kept out of this domain.
        return string.Equals(node.Category, "services", StringComparison.OrdinalIgnoreCase)
            && !AccountingFirmCapability.IsDedicated(node.Code);
    }
}
