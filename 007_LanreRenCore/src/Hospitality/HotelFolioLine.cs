namespace LanreRen.Core.Hospitality;

/// <summary>
/// One charge on a folio; Category takes the HotelChargeCategories values and TaxRate is a
/// fraction (0.15 = 15%).
/// </summary>
public sealed class HotelFolioLine
{
    public Guid Id { get; set; }
    public Guid FolioId { get; set; }
    public int LineNo { get; set; }
    public string Category { get; set; } = HotelChargeCategories.Other;
    public string Description { get; set; } = string.Empty;
    public DateOnly ServiceDate { get; set; }
    public decimal Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal Amount { get; set; }
    public decimal TaxRate { get; set; }
    public string? Reference { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
}
