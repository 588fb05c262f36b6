/*
 * Checks that recalculation numbers the lines, prices each one and sums the order, refusing an
 * order discount below zero or above the subtotal.
 */
using LanreRen.Core.Pos;

namespace LanreRen.Tests.Core;

public class PosOrderCalculatorTests
{
    [Theory]
    [InlineData(5, true, 109)]
    [InlineData(100, true, 14)]
    [InlineData(101, false, 0)]
    [InlineData(-1, false, 0)]
    public void Recalculate_discounts_then_taxes_each_line_and_caps_the_order_discount_at_the_subtotal(
        double orderDiscount, bool ok, double total)
    {
        var order = new PosOrder
        {
            DiscountAmount = (decimal)orderDiscount,
            Lines =
            [
                new() { Quantity = 2m, UnitPrice = 50m, DiscountPercent = 0.1m, TaxRate = 0.14m },
                new() { Quantity = 1m, UnitPrice = 20m, DiscountPercent = 0.5m, DiscountAmount = 5m, TaxRate = 0.14m },
            ],
        };

        var result = PosOrderCalculator.Recalculate(order);

        Assert.Equal(ok, result.IsSuccess);
        Assert.Equal([(1, 10m, 90m, 12.6m), (2, 10m, 10m, 1.4m)],
            order.Lines.Select(l => (l.LineNo, l.DiscountAmount, l.LineAmount, l.TaxAmount)));
        Assert.Equal((100m, 14m), (order.Subtotal, order.TaxAmount));
        Assert.Equal((decimal)total, order.Total);
    }
}
