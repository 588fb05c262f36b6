/*
 * Declares Italy's SDI compliance adapter with outbound support and sandbox-ready status, with
 * validation run synchronously by the Italy rule set and live submission kept off.
 */
using LanreRen.Core.Compliance;
using LanreRen.Core.Compliance.Italy;
using LanreRen.Core.EInvoice;

namespace LanreRen.Infrastructure.Compliance;

// IT fiscal authority adapter (SDI): canonical IT validation only.
public sealed class ItalySdiComplianceAdapter : IComplianceAdapter
{
    public string AdapterId => "ItalySDIAdapter";
    public string CountryCode => "IT";
    public string AuthorityCode => "SDI";
    public ComplianceSupportLevel SupportLevel => ComplianceSupportLevel.Outbound;
    public ComplianceImplementationStatus ImplementationStatus => ComplianceImplementationStatus.SandboxReady;
    public bool LiveSubmissionAvailable => false;

    /// <summary>
    /// Names the channel accreditation, digital signature and recipient code still required. It is
    /// non-null since live submission is unavailable.
    /// </summary>
    public string? LiveSubmissionBlockedReason =>
        "Accreditamento canale SDI (Web Service/SFTP/PEC), firma digitale e codice destinatario — onboarding Agenzia delle Entrate richiesto.";

    /// <summary>
    /// Validation runs inline, so an exception from it surfaces at the call and not through the
    /// returned task.
    /// </summary>
    public Task ValidateDocumentAsync(CanonicalEInvoice document, CancellationToken cancellationToken = default)
    {
        ItalySdiValidation.Validate(document);
        return Task.CompletedTask;
    }
}
