namespace LanreRen.Core.Compliance;

/// <summary>
/// Values rise with maturity, so code can compare levels, for example level &gt;= Validation.
/// </summary>
public enum ComplianceSupportLevel
{
    Research = 0,
    CountryProfile = 1,
    DocumentGeneration = 2,
    Validation = 3,
    SandboxSubmission = 4,
    ProductionIntegration = 5,
    FullCompliance = 6
}
