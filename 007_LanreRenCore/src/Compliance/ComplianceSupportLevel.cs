namespace LanreRen.Core.Compliance;

/// <summary>
/// Values rise with maturity, so code can compare levels, for example level &gt;= Validation.
/// </summary>
public enum ComplianceSupportLevel
{
    /// <summary>Only known from jurisdiction discovery; not researched yet.</summary>
    DiscoveryOnly = -1,
    Research = 0,
    CountryProfile = 1,
    DocumentGeneration = 2,
    Validation = 3,
    SandboxSubmission = 4,
    ProductionIntegration = 5,
    FullCompliance = 6,

    /// <summary>A live channel that submits outbound documents to the authority.</summary>
    Outbound = 7,

    /// <summary>A live channel in both directions: submits outbound and receives inbound documents.</summary>
    InboundAndOutbound = 8
}
