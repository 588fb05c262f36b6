/*
 * Decides which automotive features apply to a business activity code, and holds the package,
 * module, menu and screen identifiers for the automotive area. The sets and comparisons ignore
 * case. IsLive and IsWorkshop trim the code before the set lookup, while HasRental, HasTrucking
 * and HasInstallmentSales compare the raw code, so surrounding spaces make those three return
 * false. HasShowroomSales combines the two sets: it accepts a live code that is not a workshop
 * code.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Automotive;

public static class AutomotiveCapability
{
    public const string Package = "package.automotive";
    public const string Module = "module.automotive";
    /// <summary>
    /// Codes for which the automotive area is live; every code in WorkshopCodes is also in this
    /// set.
    /// </summary>
    static readonly HashSet<string> LiveCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "auto_dealer", "car_dealer", "car_rental", "trucking", "fleet_maintenance",
        "auto_parts", "auto_service", "body_shop", "tire_service", "motorcycle_repair", "car_wash"
    };

    static readonly HashSet<string> WorkshopCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "auto_service", "body_shop", "tire_service", "motorcycle_repair", "car_wash"
    };

    public static readonly string[] Screens =
    [
        "AM-DASH-SHW", "AM-DASH-RNT", "AM-DASH-TRK", "AM-HUB", "AM-VH-L/O", "AM-INS-L/O",
        "AM-RNT-L/O", "AM-TRP-L/O", "AM-EVT-L/O", "AM-WF-SALE", "AM-RES-L/O", "AM-COL-DESK",
        "AM-COM-L", "AM-RP-INS", "AM-RP-RNT", "AM-RP-TRK", "AM-RP-STK", "AM-RP-PRF"
    ];
    public static readonly string MenuId = "automotive";

    public static bool IsLive(ActivityProfile profile) => IsLive(profile.Code, profile.Capabilities);

    public static bool IsLive(string activityCode, IEnumerable<string>? capabilities = null) =>
        !string.IsNullOrWhiteSpace(activityCode) && LiveCodes.Contains(activityCode.Trim());

    /// <summary>
    /// A blank or whitespace-only code returns true here, as it does in HasTrucking and
    /// HasInstallmentSales, whereas IsLive and IsWorkshop return false for it; "auto_dealer" turns
    /// on all three features.
    /// </summary>
    public static bool HasRental(string activityCode) =>
        string.IsNullOrWhiteSpace(activityCode) || activityCode.Equals("auto_dealer", StringComparison.OrdinalIgnoreCase) ||
        activityCode.Equals("car_rental", StringComparison.OrdinalIgnoreCase) || activityCode.Equals("fleet_maintenance", StringComparison.OrdinalIgnoreCase);

    public static bool HasTrucking(string activityCode) =>
        string.IsNullOrWhiteSpace(activityCode) || activityCode.Equals("auto_dealer", StringComparison.OrdinalIgnoreCase) ||
        activityCode.Equals("trucking", StringComparison.OrdinalIgnoreCase);

    public static bool HasInstallmentSales(string activityCode) =>
        string.IsNullOrWhiteSpace(activityCode) || activityCode.Equals("auto_dealer", StringComparison.OrdinalIgnoreCase) ||
        activityCode.Equals("car_dealer", StringComparison.OrdinalIgnoreCase);

    public static bool IsWorkshop(string activityCode) =>
        !string.IsNullOrWhiteSpace(activityCode) && WorkshopCodes.Contains(activityCode.Trim());

    /// <summary>
    /// For example, "car_rental" gives true, "body_shop" gives false, and a blank code gives false.
    /// </summary>
    public static bool HasShowroomSales(string activityCode) =>
        IsLive(activityCode, []) && !IsWorkshop(activityCode);
}
