/*
 * ZATCA connector for country code SA, sharing the base class's simulation path; its live signing
 * and submission always throw.
 */
namespace LanreRen.Core.EInvoice;

public sealed class ZatcaEInvoiceConnector : LocalCapableEInvoiceConnector
{
    public ZatcaEInvoiceConnector(EInvoiceRuntimeOptions options)
        : base(options)
    {
    }

    public override string CountryCode => "SA";
    public override string AuthorityCode => "ZATCA";

    public override Task ValidateAsync(CanonicalEInvoice document, CancellationToken cancellationToken = default)
    {
        // A non-blank seller tax ID of exactly 15 characters passes; anything else throws at the
        // call itself rather than through the task.
        if (string.IsNullOrWhiteSpace(document.SellerTaxId) || document.SellerTaxId.Length != 15)
        {
            throw new InvalidOperationException("ZATCA: Seller VAT number must be 15 digits.");
        }

        return Task.CompletedTask;
    }

    protected override Task SignLiveAsync(CanonicalEInvoice document, CancellationToken cancellationToken) =>
        throw new InvalidOperationException("ZATCA CSID onboarding and cryptographic stamp not configured.");

    protected override Task SubmitLiveAsync(CanonicalEInvoice document, CancellationToken cancellationToken) =>
        throw new InvalidOperationException("ZATCA Fatoora clearance blocked — configure EInvoice:Mode=Live.");
}
