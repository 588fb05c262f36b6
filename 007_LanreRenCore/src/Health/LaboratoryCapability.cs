/*
 * Holds the laboratory menu id and its screen codes, and tells whether an activity code names that
 * menu, ignoring case and surrounding whitespace.
 */
namespace LanreRen.Core.Health;

public static class LaboratoryCapability
{
    public const string MenuId = "laboratory";
    public static readonly string[] Screens =
    [
        "LB-DASH", "LB-ORD-L/O", "LB-PAT-L/O", "LB-SVC-L/O",
        "LB-RP-TAT", "LB-RP-VOL", "HL-LAB-L/O"
    ];

    public static bool IsDedicated(string? activityCode) => string.Equals(
        activityCode?.Trim(), MenuId, StringComparison.OrdinalIgnoreCase);
}
