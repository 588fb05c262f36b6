using System.Linq;
using LanreRen.Core.Activity;
using LanreRen.Core.Automotive;
using LanreRen.Core.Bakery;
using LanreRen.Core.Health;

namespace LanreRen.Core.Commerce;

/// <summary>بسته مستقل — قابل فعال‌سازی جدا از فنگشویی.</summary>
public static class DistributionCapability
{
    public const string Package = "package.distribution";
    // همان منوی تجارت قبلی (بدون منوی نو — منطبق با docs/MENU_STRATEGY.md)
    public static readonly string[] Screens = ["CM-HUB", "CM-DASH-SLS", "CM-DASH-PUR", "CM-DASH-STK", "CM-RP-MRG", "CM-RP-TURN", "CM-TRACE-L/O"];
    public const string MenuId = "commerce";

    /// <summary>
    /// فعال‌سازی توزیع/خرده‌فروشی. فنگشویی (bakery/pos) و پزشکی/مکانیک (طبابت/ساینا) را با
    /// توزیع جدا می‌کند — وگرنه همهٔ این گروه‌ها به «خرده‌فروشی/پخش/بازاریاب»
    /// مپ می‌شوند و فنگشویی/پزشک/مکانیک به‌اشتباه منوی تجارت می‌گیرند.
    /// </summary>
    public static bool IsLive(ActivityProfile profile)
        => IsLive(
            ActivityTaxonomy.Resolve(profile.Code),
            profile.Capabilities,
            profile.Features.Inventory,
            profile.Features.PosLive,
            profile.Code);

    public static bool IsLive(ActivityNode node, ActivityProfile profile)
        => IsLive(node, profile.Capabilities, profile.Features.Inventory, profile.Features.PosLive, profile.Code);

    // Dashboard quick-links / shell commerce nav must match distribution, trading, or the retail commerce vertical.
    // Kept looser than IsLive so saved assignments with trading package still show links.
    public static bool ShowsCommerceNavigation(ActivityProfile profile)
    {
        // Dedicated trading codes show the links even when the distribution checks fail.
        if (TradingCommerceCapability.IsDedicated(profile.Code) || IsLive(profile))
            return true;

        // Cashier/POS taxonomy can omit retail pack with sparse seeds; keep commerce+inventory links for operators.
        return IsRetailCommerceVertical(
            ActivityTaxonomy.Resolve(profile.Code),
            profile.Capabilities,
            profile.Features.Inventory || profile.Capabilities.Contains("stock.product"),
            profile.Features.PosLive,
            profile.Code);
    }

    /// <summary>
    /// Strict retail/wholesale distribution — commerce category cluster (grocery/market/POS) without food-ops or business suites.
    /// </summary>
    public static bool IsRetailCommerceVertical(ActivityProfile profile)
        => IsRetailCommerceVertical(
            ActivityTaxonomy.Resolve(profile.Code),
            profile.Capabilities,
            profile.Features.Inventory || profile.Capabilities.Contains("stock.product"),
            profile.Features.PosLive,
            profile.Code);

    public static bool IsLive(
        ActivityNode node,
        IEnumerable<string> capabilities,
        bool hasInventory,
        bool posLive,
        string? activityCode = null)
        => MatchesDistributionVertical(node, capabilities, hasInventory, posLive, activityCode, retailLedOnly: false);

    public static bool IsRetailCommerceVertical(
        ActivityNode node,
        IEnumerable<string> capabilities,
        bool hasInventory,
        bool posLive,
        string? activityCode = null)
        => MatchesDistributionVertical(node, capabilities, hasInventory, posLive, activityCode, retailLedOnly: true);

    private static bool MatchesDistributionVertical(
        ActivityNode node,
        IEnumerable<string> capabilities,
        bool hasInventory,
        bool posLive,
        string? activityCode,
        bool retailLedOnly)
    {
        // The explicit activity code wins over the node code, so a profile code that resolves to a
        // fallback node is still tested as given.
        var code = activityCode ?? node.Code;
        var caps = capabilities;
        // Pharma wholesale is excluded twice here, once inside the health term and once on its
        // own, so either form keeps it out of distribution.
        if (BakeryCapability.IsLive(code, caps)
            || AutomotiveCapability.IsLive(code, caps)
            || (HealthCapability.IsLive(code, node.Category, caps)
                && !PharmaWholesaleCapability.IsLive(code, caps))
            || PharmaWholesaleCapability.IsLive(code, caps))
            return false;

        // A food activity with a live POS belongs to the food-ops side, even when it keeps
        // inventory.
        if (posLive && string.Equals(node.Category, "food", StringComparison.OrdinalIgnoreCase))
            return false;

        if (!hasInventory)
            return false;

        if (ActivityOperationalBlueprint.IsConstructionFamily(code))
            return false;

        var retailLed = IsRetailLed(node);

        // The strict retail check accepts only retail-led nodes in the commerce category. The
        // loose check below rejects retail-led nodes, so no node passes both.
        if (retailLedOnly)
            return retailLed && string.Equals(node.Category, MenuId, StringComparison.OrdinalIgnoreCase);

        if (retailLed)
            return false;

        // MenuId is the string "commerce", so the commerce category is part of this list.
        return node.Category is MenuId or "agriculture" or "logistics" or "industry" or "realestate";
    }

    /// <summary>
    /// Walks up the parent chain until a node has the retail pack. The loop depends on the taxonomy
    /// having no parent cycles.
    /// </summary>
    private static bool IsRetailLed(ActivityNode node)
    {
        var current = node;
        while (true)
        {
            if (string.Equals(current.CapabilityPack, "retail", StringComparison.OrdinalIgnoreCase))
                return true;
            if (string.IsNullOrWhiteSpace(current.Parent))
                return false;
            current = ActivityTaxonomy.Resolve(current.Parent!);
        }
    }
}
