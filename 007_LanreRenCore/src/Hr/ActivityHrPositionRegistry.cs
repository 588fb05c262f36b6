/*
 * Maps an activity node and its profile to one HR profile key, then builds the HR seed of
 * departments and positions for that key. ResolveProfileKey runs an ordered chain of checks on the
 * activity code, category, parent, capability pack and live capabilities. The first check that
 * matches decides the key, and "services" is the fallback. Resolve always starts from the baseline
 * catalog, then appends exactly one vertical catalog, chosen by that key, into the same two lists.
 * The string-only overload first resolves the node through the taxonomy and the profile through
 * the activity catalog, then delegates.
 */
using System;
using System.Collections.Generic;
using LanreRen.Core.Activity;
using LanreRen.Core.Automotive;
using LanreRen.Core.Bakery;
using LanreRen.Core.Construction;
using LanreRen.Core.Finance;
using LanreRen.Core.Health;
using LanreRen.Core.Hospitality;
using LanreRen.Core.Masters;

namespace LanreRen.Core.Hr;

/// <summary>
/// HR seed selection driven by Activity Taxonomy / Activity Profile.
/// </summary>
public static class ActivityHrPositionRegistry
{
    /// <summary>
    /// Order matters because several rules can match one code. For example, "food_manufacturing"
    /// meets the bakery rule before the later "manufacturing" substring rule, so it gets "bakery".
    /// Likewise "pharmacy" returns before the health capability check could class it as a clinic.
    /// </summary>
    public static string ResolveProfileKey(ActivityNode node, ActivityProfile profile)
    {
        var code = node.Code;

        if (string.Equals(code, "engineering_consulting", StringComparison.OrdinalIgnoreCase))
            return "engineering_consulting";

        if (BakeryIsolationCapability.IsDedicated(code) || code is "food_factory" or "food_manufacturing"
            or "beverage" or "bakery")
            return "bakery";

        if (AutomotiveIsolationCapability.IsDedicated(code) || code is "auto_dealer" or "car_dealer"
            or "car_rental" or "auto_parts" or "trucking" or "fleet_maintenance" or "auto_service")
            return "automotive";

        if (string.Equals(code, "pharmacy", StringComparison.OrdinalIgnoreCase))
            return "pharmacy";
        if (string.Equals(code, "laboratory", StringComparison.OrdinalIgnoreCase))
            return "laboratory";

        // Among live health activities, only "hospital" and "medical_center" get the hospital key;
        // every other code gets "health_clinic".
        if (HealthCapability.IsLive(code, node.Category, profile.Capabilities))
            return code is "hospital" or "medical_center" ? "health_hospital" : "health_clinic";

        if (HospitalityCapability.IsLive(code, profile.Capabilities))
            return "hospitality";

        if (FinanceGroupCapability.IsDedicated(code))
            return "finance";

        if (string.Equals(code, "law_firm", StringComparison.OrdinalIgnoreCase)
            || string.Equals(code, "legal", StringComparison.OrdinalIgnoreCase))
            return "legal";

        if (LanreRen.Core.Commerce.LogisticsCommerceIsolationCapability.IsDedicated(code))
            return "logistics";

        if (string.Equals(node.Category, "education", StringComparison.OrdinalIgnoreCase)
            || code is "school" or "institute" or "university" or "training_center")
            return "education";

        if (string.Equals(node.Category, "agriculture", StringComparison.OrdinalIgnoreCase))
            return "agriculture";

        // Catches every node in the industry category, and any code containing "manufacturing"
        // that no earlier rule has already claimed.
        if (string.Equals(node.Category, "industry", StringComparison.OrdinalIgnoreCase)
            || code.Contains("manufacturing", StringComparison.OrdinalIgnoreCase))
            return "manufacturing";

        if (LanreRen.Core.RealEstate.RealEstateCapability.IsLive(code, profile.Capabilities))
            return "real_estate";

        // A node whose parent is "general_contracting" is treated as construction even when the
        // construction and fleet checks do not recognise its own code.
        if (ConstructionOps.IsConstructionActivity(code) || ConstructionActivityFleet.IsFleetActivity(code)
            || string.Equals(node.Parent, "general_contracting", StringComparison.OrdinalIgnoreCase))
            return "construction";

        // Food service needs both the live point-of-sale feature and a food or commerce category.
        // A food node without PosLive falls through to the trading, retail or services checks.
        if (profile.Features.PosLive && node.Category is "food" or "commerce")
            return "food_service";

        if (LanreRen.Core.Commerce.WholesaleTradingOperationalSidebar.Applies(code)
            || string.Equals(profile.CapabilityPack, "trading", StringComparison.OrdinalIgnoreCase))
            return "trading";

        if (LanreRen.Core.Commerce.RetailOperationalSidebar.Applies(code)
            || string.Equals(profile.CapabilityPack, "retail", StringComparison.OrdinalIgnoreCase))
            return "retail";

        // Any activity that no earlier rule claims ends up here, and the default branch of Resolve
        // seeds the services catalog for it.
        return "services";
    }

    public static HrOrgSeedBundle Resolve(ActivityNode node, ActivityProfile profile)
    {
        var profileKey = ResolveProfileKey(node, profile);
        var depts = new List<HrOrgDepartmentSeed>();
        var positions = new List<HrOrgPositionSeed>();

        // Baseline departments and positions go in first, so every bundle holds them ahead of the
        // vertical ones appended below into the same lists.
        HrBaselineCatalog.Append(depts, positions);

        switch (profileKey)
        {
            case "engineering_consulting":
                VerticalHrCatalogs.AppendEngineeringConsultancy(depts, positions);
                break;
            case "trading":
                VerticalHrCatalogs.AppendTrading(depts, positions);
                break;
            case "retail":
                VerticalHrCatalogs.AppendRetail(depts, positions);
                break;
            case "construction":
                VerticalHrCatalogs.AppendConstruction(depts, positions);
                break;
            case "automotive":
                VerticalHrCatalogs.AppendAutomotive(depts, positions);
                break;
            // Both health keys share one catalog; the hospital flag is what separates the hospital
            // seed from the clinic seed.
            case "health_hospital":
                VerticalHrCatalogs.AppendHealth(depts, positions, hospital: true);
                break;
            case "health_clinic":
                VerticalHrCatalogs.AppendHealth(depts, positions, hospital: false);
                break;
            case "hospitality":
                VerticalHrCatalogs.AppendHospitality(depts, positions);
                break;
            case "pharmacy":
                VerticalHrCatalogs.AppendPharmacy(depts, positions);
                break;
            case "laboratory":
                VerticalHrCatalogs.AppendLaboratory(depts, positions);
                break;
            case "bakery":
                VerticalHrCatalogs.AppendBakery(depts, positions);
                break;
            case "food_service":
                VerticalHrCatalogs.AppendFoodService(depts, positions);
                break;
            case "logistics":
                VerticalHrCatalogs.AppendLogistics(depts, positions);
                break;
            case "education":
                VerticalHrCatalogs.AppendEducation(depts, positions);
                break;
            case "finance":
                VerticalHrCatalogs.AppendFinance(depts, positions);
                break;
            case "legal":
                VerticalHrCatalogs.AppendLegal(depts, positions);
                break;
            case "manufacturing":
                VerticalHrCatalogs.AppendManufacturing(depts, positions);
                break;
            case "agriculture":
                VerticalHrCatalogs.AppendAgriculture(depts, positions);
                break;
            case "real_estate":
                VerticalHrCatalogs.AppendRealEstate(depts, positions);
                break;
            // Handles "services" and any key not listed above.
            default:
                VerticalHrCatalogs.AppendServices(depts, positions);
                break;
        }

        // The bundle carries the resolved key next to the combined baseline and vertical lists.
        return new HrOrgSeedBundle(profileKey, depts, positions);
    }

    /// <summary>
    /// Entry point for callers holding only an activity code; how an unknown code is handled is
    /// decided by ActivityTaxonomy.Resolve.
    /// </summary>
    public static HrOrgSeedBundle Resolve(string activityCode)
    {
        var node = ActivityTaxonomy.Resolve(activityCode);
        var profile = ActivityCatalog.Resolve(node);
        return Resolve(node, profile);
    }
}
