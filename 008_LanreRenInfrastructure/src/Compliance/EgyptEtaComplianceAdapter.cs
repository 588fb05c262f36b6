/*
 * Describes Egypt's ETA adapter as live-ready for inbound and outbound documents, and hands
 * validation to an ETA connector built from the injected runtime options.
 */
using LanreRen.Core.Compliance;
using LanreRen.Core.EInvoice;

namespace LanreRen.Infrastructure.Compliance;

// EG fiscal authority adapter (inbound+outbound).
// Document validation is delegated to the ETA e-invoice connector.
public sealed class EgyptEtaComplianceAdapter : IComplianceAdapter
{
    /// <summary>
    /// These runtime settings are kept only to build a connector on each validation call.
    /// </summary>
    private readonly EInvoiceRuntimeOptions _options;

    public EgyptEtaComplianceAdapter(EInvoiceRuntimeOptions options) => _options = options;

    public string AdapterId => "EgyptETAAdapter";
    public string CountryCode => "EG";
    public string AuthorityCode => "ETA";
    public ComplianceSupportLevel SupportLevel => ComplianceSupportLevel.InboundAndOutbound;
    public ComplianceImplementationStatus ImplementationStatus => ComplianceImplementationStatus.LiveReady;
    public bool LiveSubmissionAvailable => true;
    /// <summary>
    /// The reason is null because live submission is available, unlike the adapters whose live flag
    /// is false.
    /// </summary>
    public string? LiveSubmissionBlockedReason => null;

    /// <summary>
    /// A new connector is created on every call and its task is returned unawaited, so completion,
    /// faults and cancellation all come straight from the connector.
    /// </summary>
    public Task ValidateDocumentAsync(CanonicalEInvoice document, CancellationToken cancellationToken = default)
        => new EtaEInvoiceConnector(_options).ValidateAsync(document, cancellationToken);
}
