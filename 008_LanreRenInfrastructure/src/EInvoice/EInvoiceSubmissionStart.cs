using LanreRen.Core.EInvoice;

namespace LanreRen.Infrastructure.EInvoice;

/// <summary>
/// What EInvoiceSubmissionLedger.StartAsync hands back: the attempt to submit under, and whether it
/// is an in-flight or succeeded attempt reused instead of a new one.
/// </summary>
public sealed record EInvoiceSubmissionStart(EInvoiceSubmissionAttempt Attempt, bool Reused);
