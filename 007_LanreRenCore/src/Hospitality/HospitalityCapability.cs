/*
 * Decides whether the hospitality module is live. The first check is whether the capabilities
 * include the package string, ignoring case. Failing that, the trimmed activity code must be one
 * of five listed codes.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Hospitality;

/// <summary>Hospitality module — live for the hospitality package or declared activities (hotel, resort, travel, tours, events).</summary>
public static class HospitalityCapability
{
    public const string Package = "package.hospitality";
    public const string MenuId = "hospitality";

    private static readonly HashSet<string> LiveCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "hotel", "resort", "travel_agency", "tour_operator", "event_management"
    };

    public static bool IsLive(ActivityProfile profile) =>
        IsLive(profile.Code, profile.Capabilities);

    public static bool IsLive(string? activityCode, IEnumerable<string> capabilities)
    {
        // The package check comes first, so a matching capability makes the result true even when
        // the code is null or unlisted.
        if (capabilities.Contains(Package, StringComparer.OrdinalIgnoreCase))
        {
            return true;
        }

        // A null, empty or whitespace code gives false. " Hotel " trims to "Hotel" and matches
        // "hotel" because the set ignores case.
        return !string.IsNullOrWhiteSpace(activityCode) && LiveCodes.Contains(activityCode.Trim());
    }

    public static readonly string[] Screens =
    [
        "HT-HUB", "HT-DASH-OCC", "HT-RSV-L/O", "HT-ROOM-L/O", "HT-RP-REV",
    ];
}
