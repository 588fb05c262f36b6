namespace LanreRen.Core.Compliance;

/// <summary>Immutable view of a jurisdiction adapter (read-only; never embeds secrets or HTTP calls).</summary>
public sealed class ComplianceAdapterDescriptor
{
    public required string AdapterId { get; init; }
    public required string CountryCode { get; init; }
    public required string AuthorityCode { get; init; }
    public ComplianceSupportLevel SupportLevel { get; init; }
    public ComplianceImplementationStatus ImplementationStatus { get; init; }
    /// <summary>
    /// True only for partially supported EG or SA profiles, as set by
    /// ComplianceCountryResolver.DescribeAdapter.
    /// </summary>
    public bool LiveSubmissionAvailable { get; init; }
    public string? BlockedReason { get; init; }
}
