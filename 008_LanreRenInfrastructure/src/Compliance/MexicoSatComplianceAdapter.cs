/*
 * Declares Mexico's SAT CFDI compliance adapter, limited to document generation, with validation
 * done synchronously by the Mexico rule set.
 */
using LanreRen.Core.Compliance;
using LanreRen.Core.Compliance.Mexico;
using LanreRen.Core.EInvoice;

namespace LanreRen.Infrastructure.Compliance;

// MX fiscal authority adapter (CFDI 4.0).
public sealed class MexicoSatComplianceAdapter : IComplianceAdapter
{
    public string AdapterId => "MexicoSATAdapter";
    public string CountryCode => "MX";
    public string AuthorityCode => "SAT";
    public ComplianceSupportLevel SupportLevel => ComplianceSupportLevel.DocumentGeneration;
    public ComplianceImplementationStatus ImplementationStatus => ComplianceImplementationStatus.SandboxReady;
    public bool LiveSubmissionAvailable => false;

    /// <summary>
    /// Explains the missing accreditation, seal certificate and credentials. This text is provided
    /// only by adapters whose live flag is false.
    /// </summary>
    public string? LiveSubmissionBlockedReason =>
        "CFDI 4.0 PAC accreditation, CSD (certificado de sello digital) and SAT web service credentials required.";

    /// <summary>
    /// The method completes synchronously, so if validation throws, the caller sees the exception
    /// before any task exists.
    /// </summary>
    public Task ValidateDocumentAsync(CanonicalEInvoice document, CancellationToken cancellationToken = default)
    {
        MexicoSatValidation.Validate(document);
        return Task.CompletedTask;
    }
}
