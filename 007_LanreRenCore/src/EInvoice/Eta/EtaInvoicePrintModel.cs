/*
 * Immutable data for printing an ETA invoice: the positional values carry identity, parties, QR
 * data, totals and status, and the init-only properties add addresses, codes, amounts, lines and a
 * portal link.
 */
namespace LanreRen.Core.EInvoice.Eta;

/// <summary>Print model for ETA invoice view.</summary>
public sealed record EtaInvoicePrintModel(
    string InvoiceNumber,
    string CompanyName,
    string SellerTaxId,
    string? BuyerName,
    string? BuyerTaxId,
    string? Uuid,
    string? QrUrl,
    string? QrImageDataUri,
    decimal Total,
    decimal Tax,
    string Status,
    DateTimeOffset? SubmittedAt)
{
    public string? SellerAddress { get; init; }
    public string? BuyerAddress { get; init; }
    public string? ActivityCode { get; init; }
    public string? BranchCode { get; init; }
    public decimal Subtotal { get; init; }
    public decimal Discount { get; init; }
    /// <summary>
    /// Defaults to an empty array, so a model built without lines enumerates nothing instead of
    /// null.
    /// </summary>
    public IReadOnlyList<EtaReceiptPrintLine> Lines { get; init; } = Array.Empty<EtaReceiptPrintLine>();
    public string? PortalPrintUrl { get; init; }
}
