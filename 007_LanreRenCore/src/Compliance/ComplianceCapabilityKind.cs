namespace LanreRen.Core.Compliance;

/// <summary>
/// A country may need several kinds at once, such as EInvoice together with Clearance.
/// </summary>
public enum ComplianceCapabilityKind
{
    EInvoice,
    EReceipt,
    Fiscalization,
    Clearance,
    RealTimeReporting,
    Peppol,
    B2B,
    B2C,
    B2G,
    Pos
}

/// <summary>
/// Integer values are fixed; BlockedExternalPrerequisite is not a point on the progress scale.
/// </summary>
public enum ComplianceImplementationStatus
{
    NotAssessed = 0,
    NotStarted = 1,
    ResearchProfile = 2,
    PartiallySupported = 3,
    FullySupported = 4,
    BlockedExternalPrerequisite = 5,

    /// <summary>Validated against the authority's sandbox; live submission not enabled yet.</summary>
    SandboxReady = 6,

    /// <summary>Ready for live submission to the authority.</summary>
    LiveReady = 7
}

/// <summary>
/// Numbers rise from a proposal to a mandate in force.
/// </summary>
public enum ComplianceDiscoveryTier
{
    Proposed = 0,
    Announced = 1,
    ActiveRollout = 2,
    ActiveMandate = 3
}
