/*
 * Positional record with value equality holding invoice tax IDs, amounts and number.
 */
namespace LanreRen.Core.EInvoice;

public sealed record LegalInvoiceSnapshot(string SellerTaxId, string BuyerTaxId, decimal Total, decimal Tax, string DocumentNumber);
