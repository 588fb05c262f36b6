/*
 * Decides whether the bakery package is live for an activity and lists its screen codes and menu
 * id. The decision rests only on the activity code, which is trimmed and then matched without
 * regard to case against a fixed set of food-production codes.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Bakery;

public static class BakeryCapability
{
    public const string Package = "package.bakery";

    public static readonly string[] Screens =
    [
        "BK-DASH-MFG",
        "BK-DASH-ORD",
        "BK-DASH-FLT",
        "BK-DASH-PRD",
        "BK-HUB",
        "BK-REC-L/O",
        "BK-PO-L/O",
        "BK-WST-L",
        "BK-QC-L",
        "BK-RT-L/O",
        "BK-VH-L/O",
        "BK-DSP-L/O",
        "BK-WH-CTL",
        "BK-RP-L",
        "BK-MRP-L",
        "BK-FCT-L",
        "BK-DRV-L",
        "BK-VAN-STK",
    ];

    /// <summary>
    /// Matching ignores case, so "Bakery" and "BAKERY" both count as food production.
    /// </summary>
    private static readonly HashSet<string> FoodProductionCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "bakery",
        "confectionery",
        "central_bakery",
        "food_manufacturing",
        "food_factory",
    };

    public static bool IsLive(ActivityProfile profile) =>
        IsLive(profile.Code, profile.Capabilities);

    /// <summary>
    /// A null or blank code is never live; " bakery " is trimmed to "bakery" before the lookup, so
    /// surrounding spaces do not prevent a match.
    /// </summary>
    public static bool IsLive(string? activityCode, IEnumerable<string> capabilities) =>
        !string.IsNullOrWhiteSpace(activityCode) && FoodProductionCodes.Contains(activityCode.Trim());

    public static readonly string MenuId = "bakery";
}
