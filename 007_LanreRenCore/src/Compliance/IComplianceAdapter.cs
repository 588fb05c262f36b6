/*
 * Contracts for per-country compliance adapters, which report their authority, support level and
 * live-submission availability and validate a canonical e-invoice. They also cover submitters that
 * report whether they can submit live.
 */
using LanreRen.Core.EInvoice;

namespace LanreRen.Core.Compliance;

public interface IComplianceAdapter
{
    string AdapterId { get; }
    string CountryCode { get; }
    string AuthorityCode { get; }
    ComplianceSupportLevel SupportLevel { get; }
    ComplianceImplementationStatus ImplementationStatus { get; }
    bool LiveSubmissionAvailable { get; }
    string? LiveSubmissionBlockedReason { get; }

    Task ValidateDocumentAsync(CanonicalEInvoice document, CancellationToken cancellationToken = default);
}

public interface IComplianceInvoiceSubmitter
{
    string AdapterId { get; }
    bool CanSubmitLive { get; }
}
