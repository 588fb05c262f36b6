/*
 * Holds stored e-invoice governance records and the path from a company's country code to a
 * working adapter. The four record classes are mutable property bags whose statuses are free
 * strings and whose payloads are JSON text. EInvoiceAdapterFactory has EInvoiceCountryResolver
 * normalize the code and fetch the catalog profile, then asks EInvoiceConnectorRegistry for a
 * connector for that code under the runtime options, and wraps any hit in
 * ExistingConnectorCountryAdapter. EInvoiceCountryIsolation is a separate guard that pins an
 * authority integration to one company country by throwing on a mismatch.
 */
using System.Text.Json;
using LanreRen.Core.Compliance;

namespace LanreRen.Core.EInvoice;

public sealed class EInvoiceCountryProfileRecord
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string CountryCode { get; set; } = string.Empty;
    public string AuthorityCode { get; set; } = string.Empty;
    public string AdapterId { get; set; } = string.Empty;
    public string Version { get; set; } = "1";
    public string Status { get; set; } = "Research";
    /// <summary>
    /// Stored as raw JSON text that defaults to an empty object; these classes neither parse nor
    /// validate it.
    /// </summary>
    public string ConfigurationJson { get; set; } = "{}";
    public DateTimeOffset EffectiveFrom { get; set; }
    public DateTimeOffset? EffectiveTo { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
}

public sealed class EInvoiceComplianceSnapshot
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid EInvoiceId { get; set; }
    public string CountryCode { get; set; } = string.Empty;
    public string AuthorityCode { get; set; } = string.Empty;
    public string ProfileVersion { get; set; } = string.Empty;
    public string SnapshotJson { get; set; } = "{}";
    public DateTimeOffset CreatedAt { get; set; }
}

public sealed class EInvoiceSubmissionAttempt
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid EInvoiceId { get; set; }
    public string CountryCode { get; set; } = string.Empty;
    public string AuthorityCode { get; set; } = string.Empty;
    public int AttemptNumber { get; set; }
    public string IdempotencyKey { get; set; } = string.Empty;
    public string Status { get; set; } = "Queued";
    public int? HttpStatus { get; set; }
    public string? ErrorCode { get; set; }
    public string? ErrorMessage { get; set; }
    public string? ResponseReference { get; set; }
    public string ResponseJson { get; set; } = "{}";
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? CompletedAt { get; set; }
}

public sealed class EInvoiceSubmissionJob
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid EInvoiceId { get; set; }
    public string CountryCode { get; set; } = string.Empty;
    public string AuthorityCode { get; set; } = string.Empty;
    public string IdempotencyKey { get; set; } = string.Empty;
    public string Status { get; set; } = "Queued";
    public int AttemptCount { get; set; }
    /// <summary>
    /// Defaults to 3 for a freshly constructed job; these classes do not check AttemptCount against
    /// it.
    /// </summary>
    public int MaxAttempts { get; set; } = 3;
    public DateTimeOffset NextAttemptAt { get; set; }
    public DateTimeOffset? LeaseExpiresAt { get; set; }
    public string? LastError { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }
}

public sealed class EInvoiceCountryResolver
{
    private readonly JurisdictionDiscoveryCatalog _catalog;

    public EInvoiceCountryResolver(JurisdictionDiscoveryCatalog catalog) => _catalog = catalog;

    /// <summary>
    /// Trims and upper-cases the code, so " eg " becomes "EG"; a null code stays null and is still
    /// passed to FindByIso. The result keeps the normalized code alongside whatever profile the
    /// catalog returns, and that profile may be null.
    /// </summary>
    public EInvoiceCountryResolution Resolve(string? companyCountryCode)
    {
        var code = companyCountryCode?.Trim().ToUpperInvariant();
        return new EInvoiceCountryResolution
        {
            CountryCode = code,
            Profile = _catalog.FindByIso(code)
        };
    }
}

public sealed class EInvoiceCountryResolution
{
    public string? CountryCode { get; init; }
    public CountryComplianceProfile? Profile { get; init; }
}

public static class EInvoiceCountryIsolation
{
    /// <summary>
    /// Both codes are normalized the same way and compared ordinally, so "sa " matches "SA", while
    /// "EG" against "SA" throws InvalidOperationException. A null company country never matches,
    /// and the message shows it as (missing).
    /// </summary>
    public static void RequireCompanyCountry(string? companyCountryCode, string expectedCountryCode, string authorityCode)
    {
        var actual = companyCountryCode?.Trim().ToUpperInvariant();
        var expected = expectedCountryCode.Trim().ToUpperInvariant();
        if (!string.Equals(actual, expected, StringComparison.Ordinal))
            throw new InvalidOperationException(
                $"{authorityCode} integration is restricted to company country {expected}; current company country is {actual ?? "(missing)"}.");
    }
}

public sealed class EInvoiceAdapterFactory
{
    private readonly EInvoiceCountryResolver _resolver;
    private readonly EInvoiceRuntimeOptions _options;

    public EInvoiceAdapterFactory(EInvoiceCountryResolver resolver, EInvoiceRuntimeOptions options)
    {
        _resolver = resolver;
        _options = options;
    }

    /// <summary>
    /// Returns null when the registry has no connector for the normalized code under the current
    /// options. The resolution, including a possibly null profile, is kept on the adapter.
    /// </summary>
    public IEInvoiceCountryAdapter? Resolve(string? companyCountryCode)
    {
        var resolution = _resolver.Resolve(companyCountryCode);
        var connector = EInvoiceConnectorRegistry.Resolve(resolution.CountryCode, _options);
        return connector is null ? null : new ExistingConnectorCountryAdapter(resolution, connector);
    }
}

internal sealed class ExistingConnectorCountryAdapter : IEInvoiceCountryAdapter
{
    private readonly IEInvoiceConnector _connector;
    public ExistingConnectorCountryAdapter(EInvoiceCountryResolution resolution, IEInvoiceConnector connector)
    {
        Resolution = resolution;
        _connector = connector;
    }
    /// <summary>
    /// Both codes come from the wrapped connector, not from Resolution. Validate, sign and submit
    /// forward straight to the connector with the caller's cancellation token.
    /// </summary>
    public string CountryCode => _connector.CountryCode;
    public string AuthorityCode => _connector.AuthorityCode;
    public EInvoiceCountryResolution Resolution { get; }
    public Task ValidateAsync(CanonicalEInvoice document, CancellationToken cancellationToken = default)
        => _connector.ValidateAsync(document, cancellationToken);
    public Task SignAsync(CanonicalEInvoice document, CancellationToken cancellationToken = default)
        => _connector.SignAsync(document, cancellationToken);
    public Task SubmitAsync(CanonicalEInvoice document, CancellationToken cancellationToken = default)
        => _connector.SubmitAsync(document, cancellationToken);
}
