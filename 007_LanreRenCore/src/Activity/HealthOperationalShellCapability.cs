using LanreRen.Core.Health;

namespace LanreRen.Core.Activity;

/// <summary>
/// Health operators (clinical, pharmacy, laboratory) run their own intake and control shells, so
/// generic role and commerce cockpits stay away from them.
/// </summary>
public static class HealthOperationalShellCapability
{
    /// <summary>True when any dedicated health pack claims the activity.</summary>
    public static bool Applies(string? activityCode) =>
        HealthClinicalCapability.IsDedicated(activityCode)
        || HealthPharmacyCapability.IsDedicated(activityCode)
        || HealthLaboratoryIsolationCapability.IsDedicated(activityCode);
}
