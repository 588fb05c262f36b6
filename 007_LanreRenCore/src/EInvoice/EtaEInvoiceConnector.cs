/*
 * ETA connector for country code EG: local simulation runs through the base class, while live
 * signing and live submission always throw.
 */
namespace LanreRen.Core.EInvoice;

public sealed class EtaEInvoiceConnector : LocalCapableEInvoiceConnector
{
    public EtaEInvoiceConnector(EInvoiceRuntimeOptions options)
        : base(options)
    {
    }

    public override string CountryCode => "EG";
    public override string AuthorityCode => "ETA";

    /// <summary>
    /// The checks throw synchronously rather than returning a faulted task, so the exception
    /// surfaces at the call itself; a blank seller tax ID is reported before a blank buyer name.
    /// </summary>
    public override Task ValidateAsync(CanonicalEInvoice document, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(document.SellerTaxId))
        {
            throw new InvalidOperationException("ETA: Seller tax registration is required.");
        }

        if (string.IsNullOrWhiteSpace(document.BuyerName))
        {
            throw new InvalidOperationException("ETA: Buyer name is required.");
        }

        return Task.CompletedTask;
    }

    protected override Task SignLiveAsync(CanonicalEInvoice document, CancellationToken cancellationToken) =>
        throw new InvalidOperationException("ETA live signing blocked — certificate not configured (DOC-0133).");

    protected override Task SubmitLiveAsync(CanonicalEInvoice document, CancellationToken cancellationToken) =>
        throw new InvalidOperationException("ETA live submission blocked — configure EInvoice:Mode=Live with certificate.");
}
