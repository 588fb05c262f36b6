/*
 * Picks the activity code stamped on a health invoice from the tenant, company and branch industry
 * codes, falling back to the clinic billing code.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Activity;

namespace LanreRen.Core.Health;

public static class HealthCommercialActivity
{
    public const string DefaultClinicalBillingCode = "clinic";

    public static string InvoiceActivityCode(
        TenantContext tenant,
        string? companyIndustryCode,
        string? branchIndustryCode)
    {
        // Order matters: a dedicated health activity keeps its own normalized code, and a
        // dedicated laboratory bills as clinic. Otherwise the tenant's own code is used only if
        // the entitlement guard accepts it for this company and branch; failing that, the code is
        // clinic.
        var effective = OperatingActivityResolver.EffectiveOperatingActivityCode(
            tenant.OperatingActivityCode,
            companyIndustryCode,
            branchIndustryCode);

        if (HealthClinicalCapability.IsDedicated(effective))
            return ActivityTaxonomy.Normalize(effective);

        if (LaboratoryCapability.IsDedicated(effective))
            return DefaultClinicalBillingCode;

        if (!string.IsNullOrWhiteSpace(tenant.OperatingActivityCode) &&
            OperatingActivityEntitlementGuard.ValidateRequestedActivity(
                tenant.OperatingActivityCode,
                companyIndustryCode,
                branchIndustryCode).IsSuccess)
            return ActivityTaxonomy.Normalize(tenant.OperatingActivityCode);

        return DefaultClinicalBillingCode;
    }
}
