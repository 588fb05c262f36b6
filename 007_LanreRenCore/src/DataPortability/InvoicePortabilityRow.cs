/*
 * Holds one invoice header as flat settable values for export; strings default to empty, not null.
 */
namespace LanreRen.Core.DataPortability;

/// <summary>Invoice header export row.</summary>
public sealed class InvoicePortabilityRow
{
    public string Number { get; set; } = string.Empty;
    public string Direction { get; set; } = string.Empty;
    public string State { get; set; } = "Draft";
    public string? ActivityCode { get; set; }
    public string Currency { get; set; } = string.Empty;
    /// <summary>
    /// Starts at 1 rather than 0, so a row left without a rate holds a neutral multiplier.
    /// </summary>
    public decimal ExchangeRate { get; set; } = 1m;
    public decimal Total { get; set; }
    public decimal OutstandingAmount { get; set; }
    public DateTimeOffset InvoiceDate { get; set; }
    public Guid PartyId { get; set; }
}
