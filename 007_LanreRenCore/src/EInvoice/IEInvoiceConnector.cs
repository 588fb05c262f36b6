namespace LanreRen.Core.EInvoice;

/// <summary>
/// One country's e-invoicing authority connector (ETA, ZATCA): validation, signing and
/// submission of a canonical document.
/// </summary>
public interface IEInvoiceConnector
{
    string CountryCode { get; }
    string AuthorityCode { get; }
    /// <summary>
    /// The highest phase this connector can complete with the current options.
    /// </summary>
    EInvoiceConnectorPhase MaxSupportedPhase { get; }
    Task ValidateAsync(CanonicalEInvoice document, CancellationToken cancellationToken = default);
    Task SignAsync(CanonicalEInvoice document, CancellationToken cancellationToken = default);
    Task SubmitAsync(CanonicalEInvoice document, CancellationToken cancellationToken = default);
}
