/*
 * Combines the jurisdiction catalog with adapters registered at runtime. ResolveForCompany gathers
 * three things for one country code: the catalog profile, an adapter descriptor built from catalog
 * data, and any registered adapter. ValidateAsync uses that resolution in one of two ways: it
 * passes validation to the registered adapter, or it refuses documents for active regimes that
 * have no adapter.
 */
using LanreRen.Core.EInvoice;

namespace LanreRen.Core.Compliance;

/// <summary>
/// Read-only country → compliance profile → adapter resolution.
/// </summary>
public sealed class GlobalComplianceEngine
{
    private readonly JurisdictionDiscoveryCatalog _catalog;
    private readonly IReadOnlyDictionary<string, IComplianceAdapter> _adaptersByCountry;

    public GlobalComplianceEngine(
        JurisdictionDiscoveryCatalog catalog,
        IEnumerable<IComplianceAdapter> adapters)
    {
        _catalog = catalog;
        // Keys are upper-cased and compared case-insensitively. Two adapters with the same country
        // code make ToDictionary throw, so each country has at most one registered adapter.
        _adaptersByCountry = adapters.ToDictionary(
            a => a.CountryCode.ToUpperInvariant(),
            StringComparer.OrdinalIgnoreCase);
    }

    public JurisdictionDiscoveryCatalog Catalog => _catalog;

    public ComplianceResolution ResolveForCompany(string? countryCode)
    {
        var profile = ComplianceCountryResolver.ResolveProfile(_catalog, countryCode);
        var adapter = ComplianceCountryResolver.DescribeAdapter(_catalog, countryCode);
        // The lookup trims and upper-cases its input, so " eg" finds an adapter registered as
        // "EG". A null code becomes the empty string.
        _adaptersByCountry.TryGetValue((countryCode ?? "").Trim().ToUpperInvariant(), out var registered);

        // CountryCode keeps the raw argument. Adapter is derived from catalog data, while
        // RegisteredAdapter is the runtime implementation, and either one can be null on its own.
        return new ComplianceResolution
        {
            CountryCode = countryCode,
            Profile = profile,
            Adapter = adapter,
            RequiresComplianceDocument = _catalog.RequiresElectronicComplianceRecord(countryCode),
            RegisteredAdapter = registered
        };
    }

    public async Task ValidateAsync(
        CanonicalEInvoice document,
        string? countryCode,
        CancellationToken ct = default)
    {
        var resolution = ResolveForCompany(countryCode);
        // A registered adapter takes precedence over the catalog tier, so tier rules below apply
        // only when none is registered.
        if (resolution.RegisteredAdapter is not null)
        {
            await resolution.RegisteredAdapter.ValidateDocumentAsync(document, ct);
            return;
        }

        // A country with no profile, or with an Announced or Proposed tier, returns here without
        // any validation.
        if (resolution.Profile?.DiscoveryTier is ComplianceDiscoveryTier.ActiveMandate
            or ComplianceDiscoveryTier.ActiveRollout)
        {
            throw new ComplianceNotIntegratedException(
                resolution.Profile.CountryName,
                resolution.Profile.IsoCode ?? "",
                resolution.Profile.BlockedReason ?? "Active tax document regime — TelriNia adapter integration in progress.");
        }
    }
}

public sealed class ComplianceResolution
{
    public string? CountryCode { get; init; }
    public CountryComplianceProfile? Profile { get; init; }
    public ComplianceAdapterDescriptor? Adapter { get; init; }
    public bool RequiresComplianceDocument { get; init; }
    public IComplianceAdapter? RegisteredAdapter { get; init; }
}

public sealed class ComplianceNotIntegratedException : InvalidOperationException
{
    public ComplianceNotIntegratedException(string countryName, string iso, string detail)
        : base($"Compliance ({iso} — {countryName}): {detail}")
    {
        CountryName = countryName;
        IsoCode = iso;
    }

    public string CountryName { get; }
    public string IsoCode { get; }
}
