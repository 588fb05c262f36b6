namespace LanreRen.Core.EInvoice.Eta;

/// <summary>Print model for the ETA e-receipt view.</summary>
public sealed record EtaReceiptPrintModel(
    string Kind,
    string Number,
    string TradeName,
    string Rin,
    string BranchCode,
    string PosSerial,
    string? BuyerName,
    string Uuid,
    string QrUrl,
    string QrImageDataUri,
    decimal Subtotal,
    decimal Tax,
    decimal Total,
    DateTimeOffset? SubmittedAt,
    IReadOnlyList<EtaReceiptPrintLine> Lines)
{
    /// <summary>ETA payment method code, e.g. "C" for cash.</summary>
    public string? PaymentMethod { get; init; }
    public string? SellerAddress { get; init; }
    public string? PortalPrintUrl { get; init; }
    public string? Status { get; init; }
}
