/*
 * Decides whether the trading package is live for an activity. It is live when the capability list
 * holds the package key, compared without case, or when the trimmed activity code is one of the
 * fixed trading codes.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Commerce;

/// <summary>Trading package gate: explicit capability or dedicated trading activity codes.</summary>
public static class TradingCapability
{
    public const string Package = "package.trading";

    public static bool IsLive(ActivityProfile profile) =>
        IsLive(profile.Code, profile.Capabilities);

    public static bool IsLive(string activityCode, IEnumerable<string> capabilities)
    {
        if (capabilities.Contains(Package, StringComparer.OrdinalIgnoreCase))
        {
            return true;
        }

        // Blank codes are rejected before Trim runs, so a null code without the package capability
        // yields false.
        return !string.IsNullOrWhiteSpace(activityCode)
               && TradingCodes.Contains(activityCode.Trim());
    }

    private static readonly HashSet<string> TradingCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "trading",
        "wholesale",
        "general_trading",
        "import",
        "import_export",
        "distribution",
        "b2b_commerce",
        "agent_distribution",
        "agent_wholesale",
        "steel_trading",
        "building_materials"
    };
}
