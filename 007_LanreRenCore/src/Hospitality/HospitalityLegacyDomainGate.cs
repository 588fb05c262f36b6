namespace LanreRen.Core.Hospitality;

/// <summary>Alias aligned with industry domain-gate naming for travel/event isolation.</summary>
public static class HospitalityLegacyDomainGate
{
    /// <summary>
    /// The message depends only on IsDedicated. Blank, PMS and non-hospitality codes all give the
    /// "not active" text.
    /// </summary>
    public static string IsolationNote(string? activityCode) =>
        !HospitalityLegacyIsolationCapability.IsDedicated(activityCode)
            ? "Hospitality legacy pack not active."
            : "Travel/event ops use CRM + orders shim — never hotel_* PMS tables.";
}
