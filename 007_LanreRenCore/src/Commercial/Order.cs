/*
 * Models orders and their lines and keeps their amounts consistent. OrderCalculator.Recalculate
 * validates the lines, renumbers them from 1, computes each line's amount and tax, and rolls them
 * up. FillFromQuote and FillFromRequest rebuild an order from an Approved or Converted quotation
 * or material request, then call Recalculate. Each fill replaces all lines with new Ids. Header
 * fields are set before recalculation, so a failed recalculation leaves them in place.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Commercial;

public sealed class CommercialOrder
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid PartyId { get; set; }
    public Guid? SourceQuoteId { get; set; }
    public Guid? SourceRequestId { get; set; }
    public Guid? ConvertedInvoiceId { get; set; }
    public Guid? ConvertedDeliveryId { get; set; }
    public Guid? WarehouseId { get; set; }
    public DateTimeOffset? DeliveryDate { get; set; }
    public string? SupplierStatus { get; set; }
    public string Number { get; set; } = string.Empty;
    public string Direction { get; set; } = "Sales";
    public string State { get; set; } = "Draft";
    public string Currency { get; set; } = "EGP";
    public DateTimeOffset OrderDate { get; set; }
    public string? Notes { get; set; }
    public decimal Subtotal { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal Total { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }
    public List<CommercialOrderLine> Lines { get; set; } = new();
}

public sealed class CommercialOrderLine
{
    public Guid Id { get; set; }
    public Guid OrderId { get; set; }
    public int LineNo { get; set; }
    public Guid ProductId { get; set; }
    public string? Description { get; set; }
    public decimal Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal TaxRate { get; set; }
    public decimal LineAmount { get; set; }
    public decimal TaxAmount { get; set; }
}

public static class OrderCalculator
{
    public static Result Recalculate(CommercialOrder order)
    {
        if (order.Lines.Count == 0)
            return Result.Fail("VALIDATION", "Order requires at least one line.");

        // Validation finishes before any line is touched; a zero UnitPrice or TaxRate is allowed,
        // a zero Quantity is not.
        if (order.Lines.Any(l => l.Quantity <= 0 || l.UnitPrice < 0 || l.TaxRate < 0))
            return Result.Fail("VALIDATION", "Line quantities, prices, and tax must be valid.");

        var lineNo = 1;
        foreach (var line in order.Lines)
        {
            line.LineNo = lineNo++;
            // Example: 4 at 12.5 with TaxRate 0.14 gives LineAmount 50 and TaxAmount 7, so a
            // single-line order totals 57.
            line.LineAmount = decimal.Round(line.Quantity * line.UnitPrice, 4, MidpointRounding.AwayFromZero);
            line.TaxAmount = decimal.Round(line.LineAmount * line.TaxRate, 4, MidpointRounding.AwayFromZero);
        }

        order.Subtotal = order.Lines.Sum(l => l.LineAmount);
        order.TaxAmount = order.Lines.Sum(l => l.TaxAmount);
        order.Total = order.Subtotal + order.TaxAmount;

        return Result.Ok();
    }

    public static Result FillFromQuote(CommercialOrder order, CommercialQuote quote)
    {
        // State names must match exactly; the quote's state is only read here, not changed.
        if (quote.State is not ("Approved" or "Converted"))
            return Result.Fail("VALIDATION", "Only approved quotations can become sales orders.");

        order.PartyId = quote.PartyId;
        order.Direction = string.IsNullOrWhiteSpace(quote.Direction) ? "Sales" : quote.Direction;
        // Currency is copied as is, even when blank, whereas a blank Direction falls back to
        // Sales.
        order.Currency = quote.Currency;
        order.SourceQuoteId = quote.Id;
        order.Notes = quote.Notes;
        order.Lines = quote.Lines.Select(l => new CommercialOrderLine
        {
            Id = Guid.NewGuid(),
            ProductId = l.ProductId,
            Description = l.Description,
            Quantity = l.Quantity,
            UnitPrice = l.UnitPrice,
            TaxRate = l.TaxRate
        }).ToList();
        return Recalculate(order);
    }

    public static Result FillFromRequest(CommercialOrder order, CommercialMaterialRequest request)
    {
        if (request.State is not ("Approved" or "Converted"))
            return Result.Fail("VALIDATION", "Only approved material requests can become purchase orders.");
        // The order's PartyId is not nullable, so a request without a party cannot be converted.
        if (request.PartyId is null)
            return Result.Fail("VALIDATION", "Preferred supplier is required before converting a material request.");

        order.PartyId = request.PartyId.Value;
        order.Direction = "Purchase";
        // A blank request currency falls back to EGP.
        order.Currency = string.IsNullOrWhiteSpace(request.Currency) ? "EGP" : request.Currency;
        order.WarehouseId = request.WarehouseId;
        order.SourceRequestId = request.Id;
        order.Notes = request.Notes;
        // Each EstimatedRate becomes the UnitPrice. Because TaxRate is fixed at 0, the lines start
        // untaxed and the order's Total equals its Subtotal.
        order.Lines = request.Lines.Select(l => new CommercialOrderLine
        {
            Id = Guid.NewGuid(),
            ProductId = l.ProductId,
            Description = l.Description,
            Quantity = l.Quantity,
            UnitPrice = l.EstimatedRate,
            TaxRate = 0
        }).ToList();
        return Recalculate(order);
    }
}
