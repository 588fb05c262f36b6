/*
 * Decides whether the pharma wholesale package is on for an activity. It is on either through an
 * explicit capability entry or through membership of the code in a fixed set of distribution
 * codes. The capability is checked first, and Screens lists the screen ids that belong to the
 * package.
 */
namespace LanreRen.Core.Health;

/// <summary>Pharma wholesale package — live when the capability is granted or the activity code is a wholesale/distribution code.</summary>
public static class PharmaWholesaleCapability
{
    public const string Package = "package.pharma_wholesale";
    public const string MenuId = "pharma";

    private static readonly HashSet<string> WholesaleCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "pharma_wholesale",
        "medical_distribution",
        "medical_supplies",
        "medical_equipment",
    };

    public static bool IsLive(Core.Activity.ActivityProfile profile) =>
        IsLive(profile.Code, profile.Capabilities);

    public static bool IsLive(string? activityCode, IEnumerable<string> capabilities)
    {
        // The capability match ignores case. A matching entry turns the package on whatever the
        // activity code is.
        if (capabilities.Contains(Package, StringComparer.OrdinalIgnoreCase))
            return true;
        // A null or blank code gives false. Other codes are trimmed before the case-insensitive
        // set lookup.
        return !string.IsNullOrWhiteSpace(activityCode) && WholesaleCodes.Contains(activityCode.Trim());
    }

    public static readonly string[] Screens =
    [
        "PWH-HUB",
        "PWH-DASH-STK",
        "HL-EXP-L",
        "HL-DSP-L/O",
        "PWH-RP-RECALL",
    ];
}
