/*
 * Builds and totals delivery notes. FillFromOrder copies an approved or converted order's header
 * and lines into a delivery, then returns the result of Recalculate. Recalculate validates the
 * lines, renumbers them from 1, rounds each amount and then sums the header totals.
 */
using LanreRen.BuildingBlocks;
namespace LanreRen.Core.Commercial;

public static class DeliveryCalculator
{
    public static Result Recalculate(CommercialDelivery delivery)
    {
        if (delivery.Lines.Count == 0) return Result.Fail("VALIDATION", "Delivery note requires at least one line.");
        // A zero quantity fails, but a zero price or zero tax passes. On failure no line has been
        // changed yet. TaxRate is multiplied directly, so it is a fraction.
        if (delivery.Lines.Any(l => l.Quantity <= 0 || l.UnitPrice < 0 || l.TaxRate < 0)) return Result.Fail("VALIDATION", "Line quantities, prices, and tax must be valid.");
        var no = 1;
        foreach (var line in delivery.Lines)
        {
            line.LineNo = no++;
            // Tax is taken from the already-rounded amount. For example, 3 × 2.33335 = 7.00005,
            // which rounds to 7.0001. At a rate of 0.14 the tax is 0.980014, which rounds to
            // 0.9800.
            line.LineAmount = decimal.Round(line.Quantity * line.UnitPrice, 4, MidpointRounding.AwayFromZero);
            line.TaxAmount = decimal.Round(line.LineAmount * line.TaxRate, 4, MidpointRounding.AwayFromZero);
        }
        delivery.Subtotal = delivery.Lines.Sum(l => l.LineAmount);
        delivery.TaxAmount = delivery.Lines.Sum(l => l.TaxAmount);
        delivery.Total = delivery.Subtotal + delivery.TaxAmount;
        return Result.Ok();
    }

    public static Result FillFromOrder(CommercialDelivery delivery, CommercialOrder order)
    {
        // The state check runs before any field is written, so a rejected order leaves the
        // delivery untouched.
        if (order.State is not "Approved" and not "Converted") return Result.Fail("VALIDATION", "Only approved orders can become delivery notes.");
        delivery.PartyId = order.PartyId;
        delivery.Direction = string.IsNullOrWhiteSpace(order.Direction)?"Sales":order.Direction;
        delivery.Currency = order.Currency;
        delivery.SourceOrderId = order.Id;
        delivery.WarehouseId = order.WarehouseId;
        delivery.Notes = order.Notes;
        // The existing delivery lines are discarded and every copy gets a new Id. An order with no
        // lines therefore leaves the delivery overwritten while Recalculate returns a failure.
        delivery.Lines = order.Lines.Select(l => new CommercialDeliveryLine { Id = Guid.NewGuid(), ProductId = l.ProductId, Description = l.Description, Quantity = l.Quantity, UnitPrice = l.UnitPrice, TaxRate = l.TaxRate }).ToList();
        return Recalculate(delivery);
    }

    /// <summary>
    /// Purchases add stock and everything else removes it. For example, "Sales" with quantity 5
    /// gives -5.
    /// </summary>
    public static decimal StockQuantity(string direction, decimal quantity)
        => string.Equals(direction, "Purchase", StringComparison.OrdinalIgnoreCase) ? quantity : -quantity;

    public static string StockReason(string direction)
        => string.Equals(direction, "Purchase", StringComparison.OrdinalIgnoreCase) ? "Receipt" : "Delivery";
}
