/*
 * Declares India's GSTN compliance adapter, which supports document generation only, keeps live
 * submission disabled and runs validation synchronously against the India GSTIN rule set.
 */
using LanreRen.Core.Compliance;
using LanreRen.Core.Compliance.India;
using LanreRen.Core.EInvoice;

namespace LanreRen.Infrastructure.Compliance;

// IN GST fiscal authority adapter (GSTN e-Invoice JSON schema).
public sealed class IndiaGstnComplianceAdapter : IComplianceAdapter
{
    public string AdapterId => "IndiaGSTNAdapter";
    public string CountryCode => "IN";
    public string AuthorityCode => "GSTN";
    public ComplianceSupportLevel SupportLevel => ComplianceSupportLevel.DocumentGeneration;
    public ComplianceImplementationStatus ImplementationStatus => ComplianceImplementationStatus.SandboxReady;
    public bool LiveSubmissionAvailable => false;

    /// <summary>
    /// This is set because live submission is off, and it lists the onboarding prerequisites.
    /// </summary>
    public string? LiveSubmissionBlockedReason =>
        "IRP API credentials (GSP/onboarding), e-Invoice JSON schema and sandbox clearance required via GSTN.";

    /// <summary>
    /// Nothing is awaited: validation either completes or throws straight to the caller before the
    /// completed task is returned, and the token goes unused.
    /// </summary>
    public Task ValidateDocumentAsync(CanonicalEInvoice document, CancellationToken cancellationToken = default)
    {
        IndiaGstinValidation.Validate(document);
        return Task.CompletedTask;
    }
}
