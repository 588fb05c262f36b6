namespace LanreRen.Core.Compliance;

/// <summary>
/// Read-only resolver: maps stored country + ISO code to a descriptor shown in admin / documentation.
/// Does not construct live adapters or call external services.
/// </summary>
public static class ComplianceCountryResolver
{
    public static CountryComplianceProfile? ResolveProfile(
        JurisdictionDiscoveryCatalog catalog,
        string? countryCode)
        => catalog.FindByIso(countryCode);

    public static ComplianceAdapterDescriptor? DescribeAdapter(
        JurisdictionDiscoveryCatalog catalog,
        string? countryCode)
    {
        var profile = catalog.FindByIso(countryCode);
        if (profile is null)
            return null;

        // The "or" belongs to the IsoCode pattern, so FullySupported profiles and partially
        // supported profiles outside EG/SA never report live submission.
        var live = profile.ImplementationStatus == ComplianceImplementationStatus.PartiallySupported
                   && profile.IsoCode is "EG" or "SA";

        // FindByIso only returns profiles with a non-blank IsoCode, so a missing adapter id
        // becomes something like "Pending-PL".
        return new ComplianceAdapterDescriptor
        {
            AdapterId = profile.AdapterId ?? $"Pending-{profile.IsoCode}",
            CountryCode = profile.IsoCode ?? "",
            AuthorityCode = profile.TaxAuthorityCode ?? "",
            SupportLevel = profile.SupportLevel,
            ImplementationStatus = profile.ImplementationStatus,
            LiveSubmissionAvailable = live,
            BlockedReason = profile.BlockedReason
        };
    }
}
