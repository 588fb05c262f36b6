/*
 * Declares Brazil's NF-e/NFS-e compliance adapter, which has fixed identity and capability values,
 * keeps live submission switched off and runs validation synchronously against the Brazil rule
 * set.
 */
using LanreRen.Core.Compliance;
using LanreRen.Core.Compliance.Brazil;
using LanreRen.Core.EInvoice;

namespace LanreRen.Infrastructure.Compliance;

// BR fiscal authority adapter (NF-e 4.0 / NFS-e).
public sealed class BrazilNfeComplianceAdapter : IComplianceAdapter
{
    public string AdapterId => "BrazilNFeAdapter";
    public string CountryCode => "BR";
    public string AuthorityCode => "SEFAZ";
    public ComplianceSupportLevel SupportLevel => ComplianceSupportLevel.DocumentGeneration;
    public ComplianceImplementationStatus ImplementationStatus => ComplianceImplementationStatus.SandboxReady;
    public bool LiveSubmissionAvailable => false;

    /// <summary>
    /// This is non-null because LiveSubmissionAvailable is false, and it states what live
    /// submission still needs.
    /// </summary>
    public string? LiveSubmissionBlockedReason =>
        "Certificado A1/A3, autorização SEFAZ do estado, e ambiente NF-e/NFS-e homologação/produção richiesti.";

    /// <summary>
    /// Validation finishes inline before a completed task is returned, so any exception from the
    /// validator is thrown at the call itself. The cancellation token is never read.
    /// </summary>
    public Task ValidateDocumentAsync(CanonicalEInvoice document, CancellationToken cancellationToken = default)
    {
        BrazilNfeValidation.Validate(document);
        return Task.CompletedTask;
    }
}
