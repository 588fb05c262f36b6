/*
 * Shared base for the ETA and ZATCA connectors: when Options reports local simulation, signing and
 * submission are done in process by writing artifacts and identifiers onto the invoice, otherwise
 * each call goes to the subclass's live method. The document is mutated in place and, in
 * simulation, the returned task is already completed.
 */
namespace LanreRen.Core.EInvoice;

public abstract class LocalCapableEInvoiceConnector : IEInvoiceConnector
{
    protected LocalCapableEInvoiceConnector(EInvoiceRuntimeOptions options)
    {
        Options = options;
    }

    protected EInvoiceRuntimeOptions Options { get; }

    public abstract string CountryCode { get; }
    public abstract string AuthorityCode { get; }

    public EInvoiceConnectorPhase MaxSupportedPhase =>
        Options.IsLocalSimulation ? EInvoiceConnectorPhase.Integration : EInvoiceConnectorPhase.Generation;

    public Task SignAsync(CanonicalEInvoice document, CancellationToken cancellationToken = default)
    {
        if (Options.IsLocalSimulation)
        {
            // Build runs before a missing Uuid is filled in, so the hashed payload reflects the
            // Uuid the invoice had on entry; ??= keeps an existing Uuid, while SignedAt is
            // overwritten on every call.
            var artifacts = EInvoicePhase2Support.Build(document, AuthorityCode);
            document.Uuid ??= Guid.NewGuid().ToString("N");
            document.PayloadJson = EInvoicePhase2Support.MergePhase2(
                document.PayloadJson,
                artifacts,
                AuthorityCode);
            document.SignedAt = DateTimeOffset.UtcNow;
            return Task.CompletedTask;
        }

        return SignLiveAsync(document, cancellationToken);
    }

    public Task SubmitAsync(CanonicalEInvoice document, CancellationToken cancellationToken = default)
    {
        if (Options.IsLocalSimulation)
        {
            var prefix = AuthorityCode == "ZATCA" ? "ZATCA" : "ETA";
            // A 32-character Uuid gives "ETA-" plus its first 8 characters, a dash and the UTC
            // time as yyyyMMddHHmmss; a null Uuid leaves the middle empty, as in "ETA--"; an
            // existing SubmissionId is kept.
            document.SubmissionId ??= $"{prefix}-{document.Uuid?[..Math.Min(8, document.Uuid?.Length ?? 0)]}-{DateTime.UtcNow:yyyyMMddHHmmss}";
            document.SubmittedAt = DateTimeOffset.UtcNow;
            return Task.CompletedTask;
        }

        return SubmitLiveAsync(document, cancellationToken);
    }

    public abstract Task ValidateAsync(CanonicalEInvoice document, CancellationToken cancellationToken = default);

    protected abstract Task SignLiveAsync(CanonicalEInvoice document, CancellationToken cancellationToken);
    protected abstract Task SubmitLiveAsync(CanonicalEInvoice document, CancellationToken cancellationToken);
}
