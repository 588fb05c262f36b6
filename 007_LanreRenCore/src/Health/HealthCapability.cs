/*
 * Decides from an activity's code, category and capability list whether the health module is live
 * and whether pharmacy features apply. It also exposes the health menu id and screen codes. An
 * explicit capability wins first, and otherwise the category and code lists decide. All matching
 * ignores case.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Health;

/// <summary>
/// Single source of truth for whether Clinic / practice surfaces are live.
/// Hospital = institutional (health) + capability <c>package.health</c> (governed by activity subscription).
/// </summary>
public static class HealthCapability
{
    public const string Package = "package.health";

    /// <summary>
    /// Health-category codes that keep the module off, matched after trimming.
    /// </summary>
    private static readonly HashSet<string> TradeOnlyCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "pharma_wholesale",
        "medical_supplies",
        "medical_equipment",
        "medical_distribution"
    };

    private static readonly HashSet<string> PharmacyCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "pharmacy",
        "optical",
    };

    public static readonly string[] Screens =
    [
        "HL-DASH-CLN", "HL-DASH-REV", "HL-DASH-INS",
        "HL-PAT-L/O", "HL-DOC-L/O", "HL-SVC-L/O", "HL-APT-L/O", "HL-ENC-L/O",
        "HL-RX-L/O", "HL-LAB-L/O", "HL-PAYER-L/O", "HL-POL-L/O", "HL-APR-L/O",
        "HL-CLM-L/O", "HL-DSP-L/O", "HL-NRC-L", "HL-EXP-L",
        "HL-RP-DOC", "HL-RP-PAYER", "HL-RP-CLMAGE", "HL-RP-DEN",
        "HL-PERF-TWR", "HL-WARD-L/O"
    ];

    public static readonly string MenuId = "health";

    public static bool IsLive(ActivityProfile profile) =>
        IsLive(profile.Code, profile.Category, profile.Capabilities);

    public static bool IsLive(string? activityCode, string? category, IEnumerable<string> capabilities)
    {
        // The capability turns the module on even when the category is not health or the code is
        // trade-only.
        if (capabilities.Contains(Package, StringComparer.OrdinalIgnoreCase))
            return true;
        if (!string.Equals(category, "health", StringComparison.OrdinalIgnoreCase))
            return false;
        // Example: category "health" with code " pharma_wholesale " trims to a listed code and
        // returns false, while a blank code returns true.
        return string.IsNullOrWhiteSpace(activityCode) || !TradeOnlyCodes.Contains(activityCode.Trim());
    }

    public static bool HasPharmacy(string? activityCode, IEnumerable<string> capabilities)
    {
        if (capabilities.Contains("health.pharmacy", StringComparer.OrdinalIgnoreCase))
            return true;
        // "hospital" counts along with the listed codes. A blank code without the capability is
        // never pharmacy.
        return !string.IsNullOrWhiteSpace(activityCode)
               && (PharmacyCodes.Contains(activityCode.Trim())
                   || string.Equals(activityCode.Trim(), "hospital", StringComparison.OrdinalIgnoreCase));
    }
}
