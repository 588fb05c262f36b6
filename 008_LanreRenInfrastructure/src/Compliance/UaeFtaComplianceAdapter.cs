/*
 * Declares the UAE FTA tax-invoice adapter, which supports document generation only, keeps live
 * submission off and runs validation synchronously against the UAE rule set.
 */
using LanreRen.Core.Compliance;
using LanreRen.Core.Compliance.Uae;
using LanreRen.Core.EInvoice;

namespace LanreRen.Infrastructure.Compliance;

// AE fiscal authority adapter (FTA Tax Invoice profile).
public sealed class UaeFtaComplianceAdapter : IComplianceAdapter
{
    public string AdapterId => "UaeFTAAdapter";
    public string CountryCode => "AE";
    public string AuthorityCode => "FTA";
    public ComplianceSupportLevel SupportLevel => ComplianceSupportLevel.DocumentGeneration;
    public ComplianceImplementationStatus ImplementationStatus => ComplianceImplementationStatus.SandboxReady;
    public bool LiveSubmissionAvailable => false;

    /// <summary>
    /// This is non-null because LiveSubmissionAvailable is false, and it names the service-provider
    /// onboarding and production credentials still needed.
    /// </summary>
    public string? LiveSubmissionBlockedReason =>
        "UAE Peppol 5-corner / Accredited Service Provider onboarding — B2B mandate rollout (target 2027); FTA production credentials required.";

    /// <summary>
    /// The validator runs inline, so its exceptions reach the caller directly, and the cancellation
    /// token is never consulted.
    /// </summary>
    public Task ValidateDocumentAsync(CanonicalEInvoice document, CancellationToken cancellationToken = default)
    {
        UaeFtaValidation.Validate(document);
        return Task.CompletedTask;
    }
}
