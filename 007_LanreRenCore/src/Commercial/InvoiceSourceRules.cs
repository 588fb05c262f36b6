/*
 * Fills an invoice from an order, delivery or quotation by copying header fields and rebuilding
 * its lines, then returns the result of InvoiceCalculator.Recalculate. Each method first rejects a
 * source in Draft, Cancelled or Rejected state; any other state string passes. Header fields are
 * written before recalculation, so a failing recalculation still leaves the copied values on the
 * invoice.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Commercial;

public static class InvoiceSourceRules
{
    public static Result FillFromOrder(CommercialInvoice invoice, CommercialOrder order)
    {
        if (order.State is "Draft" or "Cancelled" or "Rejected")
            return Result.Fail("CONFLICT", "Only open orders can fill an invoice.");

        invoice.PartyId = order.PartyId;
        // Direction and Currency fall back to the invoice's current value when the source leaves
        // them blank; the other fields are copied over even when null.
        invoice.Direction = string.IsNullOrWhiteSpace(order.Direction) ? invoice.Direction : order.Direction;
        invoice.WarehouseId = order.WarehouseId;
        invoice.Currency = string.IsNullOrWhiteSpace(order.Currency) ? invoice.Currency : order.Currency;
        invoice.DeliveryDate = order.DeliveryDate;
        invoice.Notes = order.Notes;
        invoice.SourceOrderId = order.Id;
        // Copied even when null, which clears any quotation link the invoice had.
        invoice.SourceQuotationId = order.SourceQuoteId;
        // Existing lines are replaced, not merged. New lines get fresh Ids and zero discount
        // fields, so Recalculate applies no line discount, and a source with no lines makes
        // Recalculate fail.
        invoice.Lines = order.Lines.Select(l => new CommercialInvoiceLine
        {
            Id = Guid.NewGuid(),
            ProductId = l.ProductId,
            Description = l.Description,
            Quantity = l.Quantity,
            UnitPrice = l.UnitPrice,
            TaxRate = l.TaxRate
        }).ToList();

        return InvoiceCalculator.Recalculate(invoice);
    }

    public static Result FillFromDelivery(CommercialInvoice invoice, CommercialDelivery delivery)
    {
        if (delivery.State is "Draft" or "Cancelled" or "Rejected")
            return Result.Fail("CONFLICT", "Only posted or approved deliveries can fill an invoice.");

        invoice.PartyId = delivery.PartyId;
        invoice.Direction = string.IsNullOrWhiteSpace(delivery.Direction) ? invoice.Direction : delivery.Direction;
        invoice.WarehouseId = delivery.WarehouseId;
        invoice.Currency = string.IsNullOrWhiteSpace(delivery.Currency) ? invoice.Currency : delivery.Currency;
        invoice.DeliveryDate = delivery.DeliveryDate;
        invoice.Notes = delivery.Notes;
        // Unlike the other two fills, a delivery-based invoice is marked not to update stock.
        invoice.UpdateStock = false;
        invoice.SourceDeliveryId = delivery.Id;
        invoice.SourceOrderId = delivery.SourceOrderId;
        invoice.Lines = delivery.Lines.Select(l => new CommercialInvoiceLine
        {
            Id = Guid.NewGuid(),
            ProductId = l.ProductId,
            Description = l.Description,
            Quantity = l.Quantity,
            UnitPrice = l.UnitPrice,
            TaxRate = l.TaxRate
        }).ToList();

        return InvoiceCalculator.Recalculate(invoice);
    }

    public static Result FillFromQuotation(CommercialInvoice invoice, CommercialQuote quote)
    {
        if (quote.State is "Draft" or "Cancelled" or "Rejected")
            return Result.Fail("CONFLICT", "Only open quotations can fill an invoice.");

        invoice.PartyId = quote.PartyId;
        invoice.Direction = string.IsNullOrWhiteSpace(quote.Direction) ? invoice.Direction : quote.Direction;
        invoice.Currency = string.IsNullOrWhiteSpace(quote.Currency) ? invoice.Currency : quote.Currency;
        // No warehouse, delivery date or order link is taken from a quotation, so those invoice
        // fields keep whatever they held.
        invoice.Notes = quote.Notes;
        invoice.SourceQuotationId = quote.Id;
        invoice.Lines = quote.Lines.Select(l => new CommercialInvoiceLine
        {
            Id = Guid.NewGuid(),
            ProductId = l.ProductId,
            Description = l.Description,
            Quantity = l.Quantity,
            UnitPrice = l.UnitPrice,
            TaxRate = l.TaxRate
        }).ToList();

        return InvoiceCalculator.Recalculate(invoice);
    }
}
