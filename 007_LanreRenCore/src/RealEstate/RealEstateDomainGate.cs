namespace LanreRen.Core.RealEstate;

/// <summary>Live backend for Real Estate pack — droplet uses setup + ops domain + Core sales desk.</summary>
public static class RealEstateDomainGate
{
    /// <summary>
    /// The message depends only on IsDedicated, not on RealEstateCapability.IsLive.
    /// </summary>
    public static string IsolationNote(string? activityCode)
    {
        if (!RealEstateIsolationCapability.IsDedicated(activityCode))
            return "Real estate pack not active.";
        return "Units/leases via assets + asset_lease_schedule_lines; marketing CRM via /v1/realestate.";
    }
}
