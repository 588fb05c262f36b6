/*
 * Decides whether an activity turns on the services platform. IsLive first rules out activities
 * claimed by the hotel, automotive, distribution, pharma wholesale, real estate or construction
 * checks, then accepts a fixed set of categories. The profile overload resolves its code through
 * the taxonomy.
 */
using LanreRen.Core.Activity;
using LanreRen.Core.Automotive;
using LanreRen.Core.Commerce;
using LanreRen.Core.Health;
using LanreRen.Core.Hospitality;
using LanreRen.Core.RealEstate;

namespace LanreRen.Core.Services;

/// <summary>Activities that light up services platform menus and Pack.SERVICES capability.</summary>
public static class ServicesCapability
{
    public const string Package = "package.services";
    public const string MenuId = "services";

    public static bool IsLive(ActivityProfile profile) =>
        IsLive(ActivityTaxonomy.Resolve(profile.Code), profile);

    public static bool IsLive(ActivityNode node, ActivityProfile profile)
    {
        if (HotelPmsCapability.IsDedicated(node.Code) ||
            AutomotiveCapability.IsLive(node.Code, profile.Capabilities) ||
            DistributionCapability.IsLive(node, profile) ||
            PharmaWholesaleCapability.IsLive(node.Code, profile.Capabilities) ||
            (HospitalityCapability.IsLive(profile) &&
             !string.Equals(node.Category, "hospitality", StringComparison.OrdinalIgnoreCase)) ||
            RealEstateCapability.IsLive(profile) ||
            ActivityOperationalBlueprint.IsConstructionFamily(node.Code))
        {
            return false;
        }

        // These comparisons are ordinal and case-sensitive, unlike the hospitality check above.
        // MenuId doubles as the "services" category name.
        return node.Category == MenuId ||
               node.Category == "education" ||
               node.Category == "civic" ||
               node.Category == "digital" ||
               node.Category == "hospitality" ||
               node.Category == "realestate";
    }

    public static readonly string[] Screens =
    [
        "SV-HUB", "SV-DASH", "SV-JOB-L/O", "SV-SCH-L/O", "SV-RP-UTIL",
    ];
}
