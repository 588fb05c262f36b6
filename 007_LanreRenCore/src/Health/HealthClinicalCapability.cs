using LanreRen.Core.Activity;

namespace LanreRen.Core.Health;

/// <summary>
/// Health tenant that has completed dedicated clinical correction (not a generic commerce template).
/// </summary>
public static class HealthClinicalCapability
{
    /// <summary>
    /// Owned tables for hospital-class institutions.
    /// </summary>
    public static readonly string[] OwnedTableNames =
    [
        "health_patients",
        "health_practitioners",
        "health_services",
        "health_appointments",
        "health_encounters",
        "health_encounter_lines",
        "health_prescriptions",
        "health_prescription_lines",
        "health_lab_orders",
        "health_lab_results",
        "health_insurance_payers",
        "health_insurance_policies",
        "health_insurance_approvals",
        "health_insurance_claims",
        "health_insurance_claim_lines",
        "health_patient_allergies",
        "health_drug_interactions",
        "health_wards",
        "health_beds",
    ];

    /// <summary>
    /// Codes that must never carry <c>health.*_desk</c> or appear as <c>is_health_*</c> business profile flags.
    /// </summary>
    private static readonly HashSet<string> PharmacyRetailCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "pharmacy",
        "optical",
        "pharma_wholesale",
    };

    /// <summary>
    /// Broader than the trade-only list in HealthCapability: adds pharmaceutical and
    /// medical_devices.
    /// </summary>
    private static readonly HashSet<string> TradeOnlyCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "medical_supplies",
        "medical_equipment",
        "medical_distribution",
        "pharmaceutical",
        "medical_devices",
    };

    /// <summary>
    /// Institutional health only:
    /// <list type="bullet">
    /// <item><c>health.package</c> / <c>package.health</c> / <c>hospital</c></item>
    /// <item><c>clinic</c>, <c>dentist</c></item>
    /// </list>
    /// Never pharmacy, optical, trade-only, or health_* inference alone.
    /// <c>laboratory</c> is InsureTech L1 — excluded from hospital-clinic defaults.
    /// </summary>
    public static bool IsDedicated(string? activityCode)
    {
        // Blank codes return false here, unlike HealthCapability.IsLive, which treats a blank
        // health code as live.
        if (string.IsNullOrWhiteSpace(activityCode))
            return false;

        // The raw code is normalised through the taxonomy first, so every later check uses the
        // resolved profile code.
        var profile = ActivityTaxonomy.Resolve(activityCode!);
        var code = profile.Code;

        if (!string.Equals(profile.Category, "health", StringComparison.OrdinalIgnoreCase))
            return false;

        // Pharmacy, optical and trade codes are rejected before the generic live check, which
        // would otherwise accept pharmacy and optical.
        if (PharmacyRetailCodes.Contains(code) || TradeOnlyCodes.Contains(code))
            return false;

        if (string.Equals(code, "laboratory", StringComparison.OrdinalIgnoreCase))
            return false;

        // Empty capabilities means only category and code decide; the package capability cannot
        // make a tenant dedicated.
        return HealthCapability.IsLive(code, profile.Category, []);
    }

    /// <summary>Pharmacy/optical omnichannel may use POS desks and branch product catalog.</summary>
    public static bool AllowsPharmacyDesks(string? activityCode) =>
        HealthCapability.HasPharmacy(activityCode, []);

    /// <summary>Dedicated health tenant must not see branch product/warehouse catalog as primary UX.</summary>
    public static bool ForbidsGenericProductCatalogInPrimaryUx(string? activityCode) =>
        IsDedicated(activityCode) && !AllowsPharmacyDesks(activityCode);
}
