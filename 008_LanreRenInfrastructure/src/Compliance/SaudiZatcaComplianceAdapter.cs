/*
 * Describes Saudi Arabia's ZATCA adapter as live-ready for inbound and outbound documents, with
 * validation handed to a ZATCA connector created from injected runtime options.
 */
using LanreRen.Core.Compliance;
using LanreRen.Core.EInvoice;

namespace LanreRen.Infrastructure.Compliance;

// SA fiscal authority adapter (inbound+outbound).
// Document validation is delegated to the ZATCA e-invoice connector.
public sealed class SaudiZatcaComplianceAdapter : IComplianceAdapter
{
    /// <summary>
    /// These options are shared by every connector this adapter creates.
    /// </summary>
    private readonly EInvoiceRuntimeOptions _options;

    public SaudiZatcaComplianceAdapter(EInvoiceRuntimeOptions options) => _options = options;

    public string AdapterId => "SaudiZATCAAdapter";
    public string CountryCode => "SA";
    public string AuthorityCode => "ZATCA";
    public ComplianceSupportLevel SupportLevel => ComplianceSupportLevel.InboundAndOutbound;
    public ComplianceImplementationStatus ImplementationStatus => ComplianceImplementationStatus.LiveReady;
    public bool LiveSubmissionAvailable => true;
    /// <summary>
    /// The reason is null because live submission is available.
    /// </summary>
    public string? LiveSubmissionBlockedReason => null;

    /// <summary>
    /// A fresh connector is built per call and its task is handed back directly, so cancellation
    /// and failures follow the connector's own behaviour.
    /// </summary>
    public Task ValidateDocumentAsync(CanonicalEInvoice document, CancellationToken cancellationToken = default)
        => new ZatcaEInvoiceConnector(_options).ValidateAsync(document, cancellationToken);
}
