/*
 * Decides whether the real estate package is live, either from an explicit package capability or
 * from a listed activity code.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.RealEstate;

/// <summary>Package gate for first-time setup + live Real Estate ops desk domain.</summary>
public static class RealEstateCapability
{
    public const string Package = "package.realestate";
    public const string MenuId = "realestate";

    private static readonly HashSet<string> LiveCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "real_estate",
        "property_management",
        "rental",
        "real_estate_broker",
        "facility_management",
    };

    public static readonly string[] Screens =
    [
        "RE-HUB",
        "RE-UNIT-L/O",
        "RE-LEASE-L/O",
        "RE-RP-OCC",
        "RE-RP-RENT",
    ];

    public static bool IsLive(ActivityProfile profile)
        => IsLive(profile.Code, profile.Capabilities);

    /// <summary>
    /// The package capability wins whatever the code; otherwise the trimmed code must be in
    /// LiveCodes, ignoring case, so " Rental " with no capabilities counts as live.
    /// </summary>
    public static bool IsLive(string? activityCode, IEnumerable<string> capabilities)
    {
        if (capabilities.Contains(Package, StringComparer.OrdinalIgnoreCase))
            return true;
        return !string.IsNullOrWhiteSpace(activityCode) && LiveCodes.Contains(activityCode.Trim());
    }
}
