namespace LanreRen.Core.Health;

/// <summary>
/// Isolation pack of the dedicated laboratory activity (<c>laboratory</c>): lab orders and results
/// live in <c>health_lab_*</c>, patients are shared under <c>health_*</c>.
/// </summary>
public static class HealthLaboratoryIsolationCapability
{
    public static readonly string[] OwnedTableNames =
    [
        "health_patients",
        "health_practitioners",
        "health_services",
        "health_lab_orders",
        "health_lab_results",
        "health_insurance_payers",
        "health_insurance_policies",
        "health_insurance_approvals",
        "health_insurance_claims",
        "health_insurance_claim_lines",
        "health_patient_allergies",
    ];

    public static readonly string[] CoreIntegrationTables =
    [
        "products", "stock_entries", "invoices", "payments",
    ];

    public static readonly string[] ForbiddenOperationalSources =
    [
        "orders", "assets", "hotel_reservations", "hotel_folios",
        "pos_orders", "bakery_production_orders", "bakery_dispatch_runs",
    ];

    /// <summary>
    /// Same test as LaboratoryCapability.IsDedicated: the trimmed code equals "laboratory",
    /// ignoring case.
    /// </summary>
    public static bool IsDedicated(string? activityCode) => LaboratoryCapability.IsDedicated(activityCode);
}
