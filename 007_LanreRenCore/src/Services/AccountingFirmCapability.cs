/*
 * Identifies the accounting firm activity and lists its screen codes. IsDedicated matches only
 * that exact code, trimmed and ignoring case, and returns false for null.
 */
namespace LanreRen.Core.Services;

/// <summary>Accounting firm: services under the package.services package.</summary>
public static class AccountingFirmCapability
{
    public const string MenuId = "accounting_firm";
    public const string Package = "package.services";

    public static bool IsDedicated(string? activityCode) =>
        string.Equals(activityCode?.Trim(), MenuId, StringComparison.OrdinalIgnoreCase);

    public static readonly string[] Screens =
    [
        "AF-DASH", "AF-DASH-UTIL", "AF-IN-L/O", "AF-REQ-L/O", "AF-SCH-L/O", "AF-CLI-L/O", "AF-ENG-L/O",
        "AF-EX-L/O", "AF-TS-L/O", "AF-INV-L/O", "AF-CLS-L/O", "AF-RP-WIP", "AF-RP-BILL",
    ];
}
