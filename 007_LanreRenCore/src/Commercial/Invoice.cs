/*
 * Holds the invoice's child records (payment schedule rows, tax charges, lines) and recomputes an
 * invoice's money fields from its lines. InvoiceCalculator.Recalculate validates the inputs and
 * renumbers the lines. It derives each line's discount, net amount and tax, then rolls them up
 * into subtotal, header discount, tax, total, rounded total and outstanding amount. Finally it
 * returns whatever PaymentScheduleRules.Normalize gives for the invoice. Intermediate values are
 * rounded to 4 decimals, and only RoundedTotal is cut to 2.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Commercial;

public sealed class CommercialInvoicePaymentSchedule
{
    public Guid Id { get; set; }
    public Guid InvoiceId { get; set; }
    public int LineNo { get; set; }
    public DateTimeOffset DueDate { get; set; }
    public decimal Amount { get; set; }
    public string? Notes { get; set; }
}

/// <summary>
/// Recalculate computes Amount for a charge whose Amount is 0 and whose Rate is positive, basing it
/// on the taxable amount; a non-zero Amount is kept as entered.
/// </summary>
public sealed class CommercialInvoiceTaxCharge
{
    public Guid Id { get; set; }
    public Guid InvoiceId { get; set; }
    public string ChargeType { get; set; } = "OnNetTotal";
    public string AccountCode { get; set; } = "";
    public decimal Rate { get; set; }
    public decimal Amount { get; set; }
    public bool IncludedIn { get; set; }
}

public sealed class CommercialInvoiceLine
{
    public Guid Id { get; set; }
    public Guid InvoiceId { get; set; }
    public int LineNo { get; set; }
    public Guid ProductId { get; set; }
    public string? Description { get; set; }
    public string? UnitOfMeasure { get; set; }
    public decimal Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    /// <summary>
    /// A fraction of the gross line value, where 0.1 means 10%; Recalculate rejects values outside
    /// 0 to 1.
    /// </summary>
    public decimal DiscountPercent { get; set; }
    /// <summary>
    /// Read as a fixed discount only while DiscountPercent is 0; Recalculate overwrites it with the
    /// discount it actually applied.
    /// </summary>
    public decimal DiscountAmount { get; set; }
    public decimal TaxRate { get; set; }
    public decimal LineAmount { get; set; }
    public decimal TaxAmount { get; set; }
    public Guid? WarehouseId { get; set; }
    public DateTimeOffset? DeliveryDate { get; set; }
    public string? Notes { get; set; }
}

public static class InvoiceCalculator
{
    public static Result Recalculate(CommercialInvoice invoice)
    {
        if (invoice.Lines.Count == 0)
            return Result.Fail("VALIDATION", "Invoice requires at least one line.");
        if (invoice.Lines.Any(l => l.Quantity <= 0 || l.UnitPrice < 0 || l.TaxRate < 0 || l.DiscountPercent < 0 || l.DiscountPercent > 1))
            return Result.Fail("VALIDATION", "Line quantities, prices, tax, and discounts must be valid.");
        if (invoice.HeaderDiscountPercent < 0 || invoice.HeaderDiscountPercent > 1 || invoice.FreightAmount < 0 || invoice.OtherCharges < 0)
            return Result.Fail("VALIDATION", "Header discount and charges must be valid.");
        // A non-positive rate is reset to 1 rather than rejected; none of the amounts below are
        // multiplied by it.
        if (invoice.ExchangeRate <= 0)
            invoice.ExchangeRate = 1m;

        var lineNo = 1;
        foreach (var line in invoice.Lines)
        {
            line.LineNo = lineNo++;
            // Example: Quantity 3 at 10.5 gives base 31.5. DiscountPercent 0.1 gives discount 3.15
            // and LineAmount 28.35, and TaxRate 0.14 gives TaxAmount 3.969.
            var base_ = decimal.Round(line.Quantity * line.UnitPrice, 4, MidpointRounding.AwayFromZero);
            // A non-zero percentage is recomputed from the current base on every run; a positive
            // fixed DiscountAmount applies only when no percentage is set.
            var discount = line.DiscountPercent == 0 && line.DiscountAmount > 0
                ? line.DiscountAmount
                : decimal.Round(base_ * line.DiscountPercent, 4, MidpointRounding.AwayFromZero);
            // This check runs inside the loop, so on failure the earlier lines already carry their
            // new LineNo and amounts.
            if (discount > base_)
                return Result.Fail("VALIDATION", "Line discount cannot exceed line amount.");
            line.DiscountAmount = discount;
            line.LineAmount = base_ - discount;
            line.TaxAmount = decimal.Round(line.LineAmount * line.TaxRate, 4, MidpointRounding.AwayFromZero);
        }

        invoice.Subtotal = invoice.Lines.Sum(l => l.LineAmount);
        // As on lines, a fixed DiscountAmount is kept only when HeaderDiscountPercent is 0, so a
        // later run with a percentage replaces the stored amount.
        var headerDiscount = invoice.DiscountAmount > 0 && invoice.HeaderDiscountPercent == 0
            ? invoice.DiscountAmount
            : decimal.Round(invoice.Subtotal * invoice.HeaderDiscountPercent, 4, MidpointRounding.AwayFromZero);
        if (headerDiscount > invoice.Subtotal)
            return Result.Fail("VALIDATION", "Header discount cannot exceed subtotal.");
        invoice.DiscountAmount = headerDiscount;
        var taxableAmount = invoice.Subtotal - invoice.DiscountAmount;
        // When tax charges exist they replace per-line tax in the total and are based on the
        // subtotal after the header discount; line TaxAmount values are still set above but not
        // summed.
        if (invoice.TaxCharges.Count > 0)
        {
            foreach (var charge in invoice.TaxCharges)
            {
                if (charge.Rate < 0 || charge.Amount < 0)
                    return Result.Fail("VALIDATION", "Tax charge rate and amount must be valid.");
                if (charge.Amount == 0 && charge.Rate > 0)
                    charge.Amount = decimal.Round(taxableAmount * charge.Rate, 4, MidpointRounding.AwayFromZero);
            }
            invoice.TaxAmount = invoice.TaxCharges.Sum(c => c.Amount);
        }
        else
        {
            invoice.TaxAmount = invoice.Lines.Sum(l => l.TaxAmount);
        }
        // Example: subtotal 28.35, no header discount, freight 5 and tax 3.969 give Total 37.319
        // and RoundedTotal 37.32; PaidAmount 40 then leaves OutstandingAmount at 0, never
        // negative.
        invoice.Total = invoice.Subtotal - invoice.DiscountAmount + invoice.FreightAmount + invoice.OtherCharges + invoice.TaxAmount;
        invoice.RoundedTotal = decimal.Round(invoice.Total, 2, MidpointRounding.AwayFromZero);
        if (invoice.PaidAmount < 0)
            invoice.PaidAmount = 0;
        invoice.OutstandingAmount = Math.Max(0m, invoice.RoundedTotal - invoice.PaidAmount);
        invoice.InWords = AmountInWords.Format(invoice.RoundedTotal, invoice.Currency, "ar");
        // Only a blank DebitTo is defaulted, chosen by whether Direction is exactly Purchase; an
        // existing value is kept.
        if (string.IsNullOrWhiteSpace(invoice.DebitTo))
            invoice.DebitTo = invoice.Direction == "Purchase" ? "2100" : "1200";

        return PaymentScheduleRules.Normalize(invoice);
    }

}
