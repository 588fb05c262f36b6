namespace LanreRen.Core.Compliance;

/// <summary>
/// TelriNia Global Compliance profile — country, tax authority, regime, e-invoice standard, support level.
/// Discovery tables describe regimes from vendor aggregators; production adapters expose a subset.
/// </summary>
public sealed class CountryComplianceProfile
{
    public required string CountryName { get; init; }
    public string? IsoCode { get; init; }
    public string? TaxAuthorityCode { get; init; }
    public string? TaxAuthorityName { get; init; }
    public string? RegimeCode { get; init; }
    /// <summary>
    /// Set by LoadEmbedded from the DiscoveryStatus text; text it does not recognize becomes
    /// Proposed.
    /// </summary>
    public ComplianceDiscoveryTier DiscoveryTier { get; init; }
    public string? DiscoveryStatus { get; init; }
    public string? TechnicalModel { get; init; }
    public string? KeyDateSummary { get; init; }
    public ComplianceSupportLevel SupportLevel { get; init; }
    public ComplianceImplementationStatus ImplementationStatus { get; init; }
    public string? AdapterId { get; init; }
    /// <summary>
    /// This default and the VerificationStatus default only apply to profiles built directly;
    /// LoadEmbedded supplies the same fallbacks when the JSON omits either field.
    /// </summary>
    public string OfficialSourceUrl { get; init; } = "https://e-invoicing.org/countries/";
    public string VerificationStatus { get; init; } = "DISCOVERY_AID_NOT_OFFICIAL";
    public string? LastVerifiedDiscovery { get; init; }
    public string? BlockedReason { get; init; }
}
