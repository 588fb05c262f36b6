namespace LanreRen.Core.Health;

/// <summary>
/// Gate for dedicated health clinical profiles.
/// Institutional clinic only — health_* tables, no branch product catalog ownership.
/// </summary>
public static class HealthClinicalDomainGate
{
    /// <summary>
    /// Institutional clinic only — distinct from pharmacy/optical/trade.
    /// </summary>
    public static bool RequiresClinicalDomain(string? industryCode) =>
        HealthClinicalCapability.IsDedicated(industryCode);

    /// <summary>
    /// A non-dedicated tenant gets the legacy note, including pharmacy, trade, laboratory and blank
    /// codes.
    /// </summary>
    public static string IsolationNote(string? industryCode)
    {
        if (!HealthClinicalCapability.IsDedicated(industryCode))
            return "Legacy or pharmacy/trade health — see activity manifest.";

        return "Clinical data in health_* tables; medicine lookups via /v1/clinic/formulary only.";
    }
}
