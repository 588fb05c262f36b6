namespace LanreRen.Core.Health;

/// <summary>
/// Dedicated retail-pharmacy activity (<c>pharmacy</c>): prescription-driven
/// dispense, controlled-substance ledger, interactions/allergy checks, recall,
/// and a pharmacy-specific operator UX.
/// </summary>
/// <remarks>
/// Product master data for this line is the drug formulary
/// (<c>health_drug_formulary</c> via <c>/v1/clinic/formulary</c>). Generic item
/// catalog UIs must not be the primary entry path for pharmacy operators.
/// Pharmacy operations live in <c>health_*</c> tables.
/// </remarks>
public static class HealthPharmacyCapability
{
    /// <summary>Retail-pharmacy activity codes that require pharmacy-native UX.</summary>
    private static readonly HashSet<string> RetailPharmacyCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "pharmacy"
    };

    /// <summary>
    /// The code is trimmed and compared case-insensitively, so " Pharmacy " matches; null or blank
    /// is never dedicated.
    /// </summary>
    public static bool IsDedicated(string? activityCode)
        => !string.IsNullOrWhiteSpace(activityCode)
           && RetailPharmacyCodes.Contains(activityCode.Trim());

    /// <summary>
    /// True when the tenant’s active pharmacy activity must not treat the
    /// generic item catalog as the primary pharmacy workflow.
    /// </summary>
    public static bool ForbidsGenericProductCatalogInPrimaryUx(string? activityCode)
        => IsDedicated(activityCode);

    /// <summary>
    /// Health/pharmacy-domain tables that must exist independently of the
    /// generic items/products module for dedicated pharmacy operation.
    /// </summary>
    public static readonly string[] OwnedTableNames =
    [
        "health_patients",
        "health_prescriptions",
        "health_prescription_lines",
        "health_pharmacy_dispenses",
        "health_pharmacy_dispense_lines",
        "health_pharmacy_recalls",
        "health_pharmacy_recall_lines",
        "health_pharmacy_clinical_events",
        "health_narcotic_register",
        "health_patient_allergies",
        "health_drug_interactions"
    ];
}

/// <summary>
/// Isolation guard for tests and API composition: dedicated pharmacy must not
/// require generic <c>items</c>, <c>products</c>, or <c>inventory_batches</c>.
/// </summary>
public static class HealthPharmacyDomainGate
{
    /// <summary>
    /// This uses the same code set as IsDedicated, so both answers always stay in step.
    /// </summary>
    public static bool RequiresPharmacyDomain(string? industryCode)
        => HealthPharmacyCapability.IsDedicated(industryCode);

    /// <summary>
    /// The returned text depends only on whether the code is a dedicated pharmacy activity.
    /// </summary>
    public static string IsolationNote(string? industryCode)
        => HealthPharmacyCapability.IsDedicated(industryCode)
            ? "Pharmacy ops in health_* tables; catalog via /v1/clinic/formulary; stock via /v1/clinic/pharmacy-warehouses."
            : "Not a dedicated retail pharmacy activity.";
}
