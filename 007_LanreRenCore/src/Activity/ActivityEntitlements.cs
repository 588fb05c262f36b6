/*
 * Derives vertical package entitlement strings for an activity node from capability checks and its
 * category. Each capability is checked with an empty second collection. VerticalEntitlements
 * builds the list in a fixed order, and packages can stack, for example hospitality alongside
 * services. MergeIndustryCapabilities trims the incoming pack capabilities and appends the
 * vertical packages that are missing, comparing without case.
 */
using LanreRen.Core.Automotive;
using LanreRen.Core.Bakery;
using LanreRen.Core.Health;
using LanreRen.Core.Hospitality;
using LanreRen.Core.RealEstate;

namespace LanreRen.Core.Activity;

/// <summary>
/// Deterministic vertical entitlements for <b>all</b> official activities (industry + reference starter packs).
/// </summary>
public static class ActivityEntitlements
{
    public static IReadOnlyList<string> VerticalEntitlements(ActivityNode node)
    {
        var list = new List<string>();

        if (BakeryCapability.IsLive(node.Code, []))
        {
            list.Add("package.bakery");
        }

        // Pharma wholesale and health are exclusive; when both are live, only
        // package.pharma_wholesale is granted.
        if (PharmaWholesaleCapability.IsLive(node.Code, []))
        {
            list.Add("package.pharma_wholesale");
        }
        else if (HealthCapability.IsLive(node.Code, node.Category, []))
        {
            list.Add("package.health");
        }

        if (AutomotiveCapability.IsLive(node.Code, []))
        {
            list.Add("package.automotive");
        }

        if (HospitalityCapability.IsLive(node.Code, []))
        {
            list.Add("package.hospitality");
        }

        if (RealEstateCapability.IsLive(node.Code, []))
        {
            list.Add("package.realestate");
        }

        // Distribution is the fallback for goods categories without a bakery, automotive, pharma,
        // health or construction vertical. Hospitality and real estate are not excluded, so they
        // can stack with it. The category match here is case-sensitive.
        if (node.Category is "commerce" or "agriculture" or "logistics" or "industry" &&
            !BakeryCapability.IsLive(node.Code, []) &&
            !AutomotiveCapability.IsLive(node.Code, []) &&
            !PharmaWholesaleCapability.IsLive(node.Code, []) &&
            !HealthCapability.IsLive(node.Code, node.Category, []) &&
            !ActivityOperationalBlueprint.IsConstructionFamily(node.Code))
        {
            list.Add("package.distribution");
        }

        // Service-like categories get package.services unless automotive is live.
        if (node.Category is "services" or "education" or "civic" or "digital" &&
            !AutomotiveCapability.IsLive(node.Code, []))
        {
            list.Add("package.services");
        }

        if (ShouldIncludePos(node))
        {
            list.Add("package.pos");
        }

        return list;
    }

    /// <summary>
    /// Merges industry-pack capabilities with vertical entitlements, de-duplicating case-insensitively.
    /// </summary>
    public static IReadOnlyList<string> MergeIndustryCapabilities(
        ActivityNode node,
        IEnumerable<string> industryPackCapabilities)
    {
        // A null input is treated as empty, and blank entries are dropped and the rest trimmed.
        // Duplicates within the input itself are kept.
        var merged = (industryPackCapabilities ?? [])
            .Where(static c => !string.IsNullOrWhiteSpace(c))
            .Select(static c => c.Trim())
            .ToList();

        foreach (var v in VerticalEntitlements(node))
        {
            // Example: an input of "Package.POS" blocks the vertical "package.pos" from being
            // added a second time.
            if (!merged.Contains(v, StringComparer.OrdinalIgnoreCase))
            {
                merged.Add(v);
            }
        }

        return merged;
    }

    private static bool ShouldIncludePos(ActivityNode node)
    {
        // Only the food category, ignoring case, can get POS, and bakery activities are excluded
        // from it.
        if (!string.Equals(node.Category, "food", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return !BakeryCapability.IsLive(node.Code, []);
    }
}
