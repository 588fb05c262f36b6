using LanreRen.Core.Activity;

namespace LanreRen.Core.Hospitality;

/// <summary>
/// Hospitality must not ride the generic crm_leads shim where a dedicated hotel PMS applies.
/// Dedicated hotel PMS for hotel/resort; travel/event keep CRM + assets.
/// </summary>
public static class HospitalityDomainGate
{
    /// <summary>
    /// Hotel and resort style codes are decided by HotelPmsCapability. Everything in this gate
    /// builds on that answer.
    /// </summary>
    public static bool RequiresDedicatedPms(string? industryCode) =>
        HotelPmsCapability.IsDedicated(industryCode);

    /// <summary>True when CRM legacy pack may still be active (travel/event only).</summary>
    public static bool AllowsLegacyShim(string? industryCode) =>
        !RequiresDedicatedPms(industryCode) && HospitalityCapability.IsLive(industryCode, []);

    /// <summary>True when legacy CRM/asset tables must not be used (dedicated PMS profile or a hotel property exists).</summary>
    public static bool MustNotUseLegacyTables(string? industryCode, bool hasHotelPropertyRow) =>
        RequiresDedicatedPms(industryCode) || hasHotelPropertyRow;

    /// <summary>
    /// Takes the first isolation rule from the registry for PMS codes. industryCode is non-blank
    /// here only if HotelPmsCapability rejects blank input.
    /// </summary>
    public static string IsolationNote(string? industryCode) =>
        RequiresDedicatedPms(industryCode)
            ? ActivityDataIsolationRegistry.For(industryCode!).IsolationRules[0]
            : "Legacy hospitality shim (CRM leads / assets) allowed for non-PMS travel/event activities only.";
}
