/*
 * One product's rate within a price list, linked back by PriceListId.
 */
namespace LanreRen.Core.Masters;

public sealed class PriceListItem
{
    public Guid Id { get; set; }
    public Guid PriceListId { get; set; }
    public Guid ProductId { get; set; }
    public decimal Rate { get; set; }
}
