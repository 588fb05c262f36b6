/*
 * Recomputes line numbers, discounts, line amounts, taxes and order totals in place on a PosOrder,
 * rounding each step to four decimals away from zero.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Pos;

public static class PosOrderCalculator
{
    public static Result Recalculate(PosOrder order)
    {
        // An empty order has its totals zeroed and skips the order discount check.
        if (order.Lines.Count == 0)
        {
            order.Subtotal = 0;
            order.TaxAmount = 0;
            order.Total = 0;
            return Result.Ok();
        }

        var lineNo = 1;
        decimal subtotal = 0;
        decimal taxTotal = 0;
        foreach (var line in order.Lines)
        {
            // Fails on the first bad line, and the earlier lines stay recalculated.
            if (line.Quantity <= 0 || line.UnitPrice < 0)
                return Result.Fail("VALIDATION", "Invalid POS line quantity or price.");
            line.LineNo = lineNo++;
            var gross = decimal.Round(line.Quantity * line.UnitPrice, 4, MidpointRounding.AwayFromZero);
            // A non-zero percentage is recomputed from the current gross on every pass; a positive
            // fixed DiscountAmount applies only when no percentage is set.
            var discount = line.DiscountPercent == 0 && line.DiscountAmount > 0
                ? line.DiscountAmount
                : decimal.Round(gross * line.DiscountPercent, 4, MidpointRounding.AwayFromZero);
            line.DiscountAmount = discount;
            line.LineAmount = gross - discount;
            // Example: 3 × 2.50 gives gross 7.5; DiscountPercent 0.1 takes 0.75 off, leaving
            // LineAmount 6.75, and TaxRate 0.14 gives tax 0.945.
            line.TaxAmount = decimal.Round(line.LineAmount * line.TaxRate, 4, MidpointRounding.AwayFromZero);
            subtotal += line.LineAmount;
            taxTotal += line.TaxAmount;
        }

        order.Subtotal = subtotal;
        order.TaxAmount = taxTotal;
        // Checked after Subtotal and TaxAmount are written, so a failure leaves them updated but
        // Total unchanged. Tax is not reduced by the order discount.
        if (order.DiscountAmount < 0 || order.DiscountAmount > subtotal)
            return Result.Fail("VALIDATION", "Order discount is invalid.");
        order.Total = decimal.Round(subtotal - order.DiscountAmount + taxTotal, 4, MidpointRounding.AwayFromZero);
        return Result.Ok();
    }
}
