using LanreRen.Core.Automotive;
using LanreRen.Core.Bakery;
using LanreRen.Core.Commerce;
using LanreRen.Core.Health;
using LanreRen.Core.Construction;
using LanreRen.Core.Finance;
using LanreRen.Core.Hospitality;
using LanreRen.Core.Pos;
using LanreRen.Core.RealEstate;
using LanreRen.Core.Services;
using LanreRen.Core.Masters;

namespace LanreRen.Core.Activity;

/// <summary>
/// Required menu surface per activity.
/// </summary>
public static class ActivityOperationalBlueprint
{
    /// <summary>
    /// Standard horizontal commercial cycle codes; dedicated activities outside this set receive
    /// a reduced mandatory cycle plus their dedicated screens.
    /// </summary>
    private static readonly HashSet<string> FullHorizontalCommercialCycleCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "trading",
        "retail",
        "wholesale",
        "general_trading"
    };

    /// <summary>
    /// Prime vertical a given profile belongs to; drives which sector suite is requested.
    /// </summary>
    public static OperationalVerticalKind VerticalKind(ActivityProfile profile)
    {
        // Checks run in a fixed priority and the first match wins, so a profile that qualifies for
        // several verticals gets only the earliest one's suite. Reordering these branches changes
        // which screens RequiredVerticalScreens demands.
        if (BakeryCapability.IsLive(profile))
        {
            return OperationalVerticalKind.Bakery;
        }

        if (PharmaWholesaleCapability.IsLive(profile))
        {
            return OperationalVerticalKind.PharmaWholesale;
        }

        // Laboratory and pharmacy are decided by activity code alone, not by live feature state,
        // and they take precedence over the general health check below.
        if (LaboratoryCapability.IsDedicated(profile.Code))
        {
            return OperationalVerticalKind.Laboratory;
        }

        if (PharmacyCapability.IsDedicated(profile.Code))
        {
            return OperationalVerticalKind.RetailPharmacy;
        }

        if (HealthCapability.IsLive(profile))
        {
            return OperationalVerticalKind.Health;
        }

        if (AutomotiveCapability.IsLive(profile))
        {
            return OperationalVerticalKind.Automotive;
        }

        // The POS flag is checked after automotive but before hospitality, real estate and
        // commerce, so a profile with PosLive set is never classified into those later verticals.
        if (profile.Features.PosLive)
        {
            return OperationalVerticalKind.Pos;
        }

        if (HospitalityCapability.IsLive(profile))
        {
            return OperationalVerticalKind.Hospitality;
        }

        if (RealEstateMarketingCapability.IsDedicated(profile.Code))
        {
            return OperationalVerticalKind.RealEstateMarketing;
        }

        if (RealEstateCapability.IsLive(profile))
        {
            return OperationalVerticalKind.RealEstate;
        }

        if (DistributionCapability.IsLive(profile) || DistributionCapability.IsRetailCommerceVertical(profile))
        {
            return OperationalVerticalKind.Commerce;
        }

        if (AccountingFirmCapability.IsDedicated(profile.Code))
        {
            return OperationalVerticalKind.AccountingFirm;
        }

        // Services needs the taxonomy entry resolved from the code as well as the profile itself.
        if (ServicesCapability.IsLive(ActivityTaxonomy.Resolve(profile.Code), profile))
        {
            return OperationalVerticalKind.Services;
        }

        if (FinanceGroupCapability.IsDedicated(profile.Code))
        {
            return OperationalVerticalKind.FinanceSuite;
        }

        // None maps to an empty vertical suite, leaving only the core screens.
        return OperationalVerticalKind.None;
    }

    /// <summary>
    /// Core screens every profile must integrate, derived from its feature flags: parties,
    /// sales invoices and payments, journal entries, receivables and ledger reports, plus
    /// purchasing, inventory and construction screens where enabled.
    /// </summary>
    public static IReadOnlyList<string> RequiredCoreScreens(ActivityProfile profile)
    {
        var list = new List<string> { "MA-PARTY-L/O", "SA-INV-L", "SA-PAY-L/O", "FI-JE-L/O", "RP-AR", "RP-GL" };
        if (profile.Features.Purchasing)
        {
            list.AddRange(["PU-INV-L/O", "PU-PO-L/O", "RP-AP"]);
        }

        if (profile.Features.Inventory)
        {
            list.AddRange(["ST-ITM-L/O", "ST-WH-L/O", "ST-LED", "ST-BAL"]);
            list.AddRange(["SA-QT-L/O", "SA-SO-L/O", "SA-DL-L/O"]);
        }

        if (IsConstructionFamily(profile.Code))
        {
            list.AddRange(ConstructionPlatformCapability.RequiredScreensForActivity(profile.Code));
        }

        // Construction screens can overlap the base list, so duplicates are removed
        // case-insensitively; the first occurrence keeps its position and casing.
        return list.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
    }

    /// <summary>
    /// Required vertical suite for a given activity. Returns empty for activities without a
    /// dedicated vertical surface.
    /// </summary>
    public static IReadOnlyList<string> RequiredVerticalScreens(ActivityProfile profile)
        => VerticalKind(profile) switch
        {
            OperationalVerticalKind.Bakery => BakeryCapability.Screens,
            OperationalVerticalKind.PharmaWholesale => PharmaWholesaleCapability.Screens,
            OperationalVerticalKind.Laboratory => LaboratoryCapability.Screens,
            OperationalVerticalKind.RetailPharmacy => PharmacyCapability.Screens,
            OperationalVerticalKind.Health => HealthCapability.Screens,
            OperationalVerticalKind.Automotive => AutomotiveCapability.Screens,
            OperationalVerticalKind.Pos => PosCapability.RequiredScreens(profile),
            OperationalVerticalKind.Commerce => DistributionCapability.Screens,
            OperationalVerticalKind.AccountingFirm => AccountingFirmCapability.Screens,
            OperationalVerticalKind.Services => ServicesCapability.Screens,
            OperationalVerticalKind.Hospitality => HospitalityCapability.Screens,
            OperationalVerticalKind.RealEstateMarketing => RealEstateMarketingCapability.Screens,
            OperationalVerticalKind.RealEstate => RealEstateCapability.Screens,
            OperationalVerticalKind.FinanceSuite => FinanceGroupCapability.VerticalScreens(profile.Code),
            _ => []
        };

    /// <summary>
    /// Screens the activity must expose in its menu. Dedicated activities outside the horizontal
    /// commercial cycle get a mandatory finance cycle followed by their dedicated screens; all
    /// others get core screens first, then vertical ones.
    /// </summary>
    public static IReadOnlyList<string> RequiredScreensForProfile(ActivityProfile profile)
    {
        // The dedicated shortcut applies only when all three hold: the registry marks the code as
        // generated-cycle, the code is not one of the four horizontal trading codes, and a
        // dedicated entry exists. If TryGet fails, the profile falls through to core plus vertical
        // screens.
        if (ActivityDedicatedRegistry.UsesGeneratedDedicatedCycleBlueprint(profile.Code)
            && !FullHorizontalCommercialCycleCodes.Contains(profile.Code)
            && ActivityDedicatedRegistry.TryGet(profile.Code, out var dedicated))
        {
            // Purchasing and inventory screens are omitted here even if the profile enables them;
            // only journal entries, parties, ledger and receivables are forced.
            string[] mandatoryCycle =
            [
                "FI-JE-L/O",
                "MA-PARTY-L/O",
                "RP-GL",
                "RP-AR"
            ];

            return mandatoryCycle
                .Concat(dedicated.Screens)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }

        // Core screens come first, so when a vertical suite repeats a core id, the core entry's
        // position is the one kept.
        return RequiredCoreScreens(profile).Concat(RequiredVerticalScreens(profile))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    /// <summary>Integrity check — returns missing required screen registry ids.</summary>
    public static IReadOnlyList<string> ValidateProfile(ActivityProfile profile)
    {
        var missing = new List<string>();
        // Matching is case-insensitive, so "rp-gl" in the profile satisfies a requirement for
        // "RP-GL". Duplicate ids in profile.Screens collapse in the set.
        var present = profile.Screens.ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Missing ids are reported in the same order as the required list; an empty result means
        // every required screen is present.
        foreach (var required in RequiredScreensForProfile(profile))
        {
            if (!present.Contains(required))
            {
                missing.Add(required);
            }
        }

        return missing;
    }

    public static bool IsConstructionFamily(string activityCode) =>
        ConstructionOps.IsConstructionActivity(activityCode);
}
