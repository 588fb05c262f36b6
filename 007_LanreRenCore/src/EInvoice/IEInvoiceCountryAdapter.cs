/*
 * Each country adapter names its country and authority, exposes a resolution, and runs validate,
 * sign and submit over one canonical invoice. None of the three steps returns a value, so a caller
 * learns only whether each task completed or failed.
 */
namespace LanreRen.Core.EInvoice;

/// <summary>
/// Country-specific e-invoicing seam: validation, signing and submission.
/// </summary>
public interface IEInvoiceCountryAdapter
{
    string CountryCode { get; }
    string AuthorityCode { get; }
    EInvoiceCountryResolution Resolution { get; }
    Task ValidateAsync(CanonicalEInvoice document, CancellationToken cancellationToken = default);
    Task SignAsync(CanonicalEInvoice document, CancellationToken cancellationToken = default);
    Task SubmitAsync(CanonicalEInvoice document, CancellationToken cancellationToken = default);
}
