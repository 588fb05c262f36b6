using LanreRen.Core.Automotive;
using LanreRen.Core.Bakery;
using LanreRen.Core.Commerce;
using LanreRen.Core.Education;
using LanreRen.Core.Finance;
using LanreRen.Core.Health;
using LanreRen.Core.Hospitality;
using LanreRen.Core.Pos;
using LanreRen.Core.RealEstate;
using LanreRen.Core.Services;

namespace LanreRen.Core.Activity;

/// <summary>
/// Isolation programme: every official activity belongs to exactly one domain pack, the pack that
/// owns its tables and screens (Share the Core — Isolate the Domain).
/// </summary>
public static class ActivityIsolationProgram
{
    /// <summary>Target number of official activities the isolation audits measure against.</summary>
    public static int OfficialActivityCount => ActivityTaxonomy.OfficialPackCount;

    /// <summary>
    /// Returns the domain pack id of an activity. Packs are tried in the same order as
    /// ActivityDataIsolationRegistry, so the pack named here is the one whose manifest the code
    /// receives. Trading codes of the retail capability pack report "commerce-retail-pack". A code
    /// no pack claims inherits its capability pack ("services", "trading" or "retail").
    /// </summary>
    public static string DomainPackFor(string? activityCode)
    {
        var node = ActivityTaxonomy.Resolve(activityCode);
        var code = node.Code;

        if (HotelPmsCapability.IsDedicated(code)) return "hotel-pms";
        if (HealthLaboratoryIsolationCapability.IsDedicated(code)) return "health-laboratory";
        if (HealthPharmacyCapability.IsDedicated(code)) return "health-pharmacy";
        if (HealthClinicalCapability.IsDedicated(code)) return "health-clinical";
        if (BakeryIsolationCapability.IsDedicated(code)) return "food-bakery";
        if (PosIsolationCapability.IsDedicated(code)) return "food-pos";
        if (AutomotiveIsolationCapability.IsDedicated(code)) return "automotive";
        if (RealEstateIsolationCapability.IsDedicated(code)) return "realestate";
        if (HospitalityLegacyIsolationCapability.IsDedicated(code)) return "hospitality-legacy";
        if (ProjectsServicesIsolationCapability.IsDedicated(code)) return "projects-services";
        if (EducationIsolationCapability.IsDedicated(code)) return "education";
        if (ManufacturingIsolationCapability.IsDedicated(code)) return "manufacturing";
        if (CivicEnterpriseIsolationCapability.IsDedicated(code)) return "civic-enterprise";
        if (DigitalEnterpriseIsolationCapability.IsDedicated(code)) return "digital-enterprise";
        if (LogisticsCommerceIsolationCapability.IsDedicated(code)) return "logistics-commerce";
        if (FinanceGroupCapability.IsDedicated(code)) return "finance-suite";
        if (TradingCommerceCapability.IsDedicated(code))
        {
            return string.Equals(node.CapabilityPack, "retail", StringComparison.OrdinalIgnoreCase)
                ? "commerce-retail-pack"
                : "trading-commerce";
        }

        return node.CapabilityPack;
    }
}
