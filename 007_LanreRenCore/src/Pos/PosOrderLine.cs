namespace LanreRen.Core.Pos;

/// <summary>
/// One sold item. DiscountPercent and TaxRate are fractions (0.14 = 14%); ModifiersJson carries
/// the picked modifiers and combo slots (see PosLineExtras).
/// </summary>
public sealed class PosOrderLine
{
    public Guid Id { get; set; }
    public Guid OrderId { get; set; }
    public int LineNo { get; set; }
    public Guid ProductId { get; set; }
    public string? Description { get; set; }
    public decimal Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal DiscountPercent { get; set; }
    public decimal DiscountAmount { get; set; }
    public decimal LineAmount { get; set; }
    public decimal TaxRate { get; set; }
    public decimal TaxAmount { get; set; }
    public string? ModifiersJson { get; set; }
}
