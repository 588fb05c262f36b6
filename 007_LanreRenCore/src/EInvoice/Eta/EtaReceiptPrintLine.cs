namespace LanreRen.Core.EInvoice.Eta;

/// <summary>
/// One printed line of an ETA receipt or invoice view; TaxRate is a percent (14 for 14%).
/// </summary>
public sealed record EtaReceiptPrintLine(
    string Description,
    decimal Quantity,
    decimal UnitPrice,
    decimal Amount,
    decimal Tax)
{
    public decimal TaxRate { get; init; }
}
