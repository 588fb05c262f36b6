/*
 * Models a quotation with its lines and keeps its amounts consistent. QuoteCalculator.Recalculate
 * requires at least one line, with positive Quantity and non-negative UnitPrice and TaxRate. It
 * renumbers the lines from 1, computes each line's amount and tax, and sums them into Subtotal,
 * TaxAmount and Total. OrderCalculator.FillFromQuote and InvoiceSourceRules.FillFromQuotation read
 * these lines and the State when turning a quotation into an order or invoice.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Commercial;

public sealed class CommercialQuote
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid PartyId { get; set; }
    public string Number { get; set; } = string.Empty;
    public string Direction { get; set; } = "Sales";
    public string State { get; set; } = "Draft";
    public string Currency { get; set; } = "EGP";
    public DateTimeOffset QuoteDate { get; set; }
    public DateTimeOffset? ValidUntil { get; set; }
    public string? Notes { get; set; }
    public decimal Subtotal { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal Total { get; set; }
    public Guid? ConvertedInvoiceId { get; set; }
    public Guid? ConvertedOrderId { get; set; }
    public Guid? SourceOpportunityId { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }
    public List<CommercialQuoteLine> Lines { get; set; } = new();
}

public sealed class CommercialQuoteLine
{
    public Guid Id { get; set; }
    public Guid QuoteId { get; set; }
    public int LineNo { get; set; }
    public Guid ProductId { get; set; }
    public string? Description { get; set; }
    public decimal Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal TaxRate { get; set; }
    public decimal LineAmount { get; set; }
    public decimal TaxAmount { get; set; }
}

public static class QuoteCalculator
{
    public static Result Recalculate(CommercialQuote quote)
    {
        if (quote.Lines.Count == 0)
            return Result.Fail("VALIDATION", "Quotation requires at least one line.");

        // Both checks run before any change, so a rejected quote is left untouched.
        if (quote.Lines.Any(l => l.Quantity <= 0 || l.UnitPrice < 0 || l.TaxRate < 0))
            return Result.Fail("VALIDATION", "Line quantities, prices, and tax must be valid.");

        var lineNo = 1;
        foreach (var line in quote.Lines)
        {
            line.LineNo = lineNo++;
            // Example: 2 at 19.99 gives 39.98, and TaxRate 0.14 gives 5.5972 kept to 4 decimals,
            // for a Total of 45.5772.
            line.LineAmount = decimal.Round(line.Quantity * line.UnitPrice, 4, MidpointRounding.AwayFromZero);
            line.TaxAmount = decimal.Round(line.LineAmount * line.TaxRate, 4, MidpointRounding.AwayFromZero);
        }

        quote.Subtotal = quote.Lines.Sum(l => l.LineAmount);
        quote.TaxAmount = quote.Lines.Sum(l => l.TaxAmount);
        quote.Total = quote.Subtotal + quote.TaxAmount;

        return Result.Ok();
    }
}
