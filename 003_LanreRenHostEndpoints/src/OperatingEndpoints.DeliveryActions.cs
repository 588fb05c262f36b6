/*
 * Applies a workflow action to a delivery. It loads the delivery with its lines, checks permission
 * for the action, and runs the transition defined by the published doc type. On Post it can add
 * stock ledger entries, and on Convert it adds a draft invoice. All changes, audit entries
 * included, are written by the single SaveChangesAsync at the end, so an early return saves
 * nothing.
 */
using System.Security.Claims;
using LanreRen.BuildingBlocks;
using LanreRen.Core.Audit;
using LanreRen.Core.Commercial;
using LanreRen.Core.DocType;
using LanreRen.Core.Inventory;
using LanreRen.Core.Security;
using LanreRen.Infrastructure.Persistence;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Host.Endpoints;

public static partial class OperatingEndpoints
{
    private static async Task<IResult> PerformDeliveryAction(
        Guid id,
        TransitionRequest request,
        TenantContext tenant,
        LanreRenDbContext db,
        PermissionEvaluator permissions,
        IClock clock,
        CancellationToken ct)
    {
        var delivery = await db.Deliveries.Include(d => d.Lines).FirstOrDefaultAsync(d => d.Id == id, ct);
        if (delivery is null) return Results.NotFound();
        // Convert is authorized as Create on the delivery doc type, but the transition below still
        // runs with the action name as sent.
        var action = request.Action.Equals("Convert", StringComparison.OrdinalIgnoreCase) ? "Create" : request.Action;
        var deliveryType = DeliveryDocType(delivery.Direction); 
        if (await AuthorizeAsync(db, tenant, deliveryType, action, permissions, ct) is { } stop) return stop;
        // FirstAsync throws if no published definition exists for this type, rather than returning
        // an error result.
        var definition = await db.DocTypeDefinitions.FirstAsync(d => d.Name == deliveryType && d.Status == "Published", ct);
        var runtime = new DocTypeRuntime();
        var document = new BusinessDocument { State = delivery.State };
        var result = runtime.Transition(definition, document, request.Action);
        // An action not allowed from the current state gives 409 with the runtime's error.
        if (!result.IsSuccess) return Results.Json(result.Error, statusCode: StatusCodes.Status409Conflict);
        // The old state is kept so the audit entry at the end can record both states.
        var previousState = delivery.State; delivery.State = document.State; delivery.UpdatedAt = clock.UtcNow;
        if (request.Action.Equals("Post", StringComparison.OrdinalIgnoreCase) && delivery.UpdateStock)
        {
            if (delivery.WarehouseId is null) return Results.BadRequest(new { error = "Warehouse is required to update stock." });
            var products = await db.Products.Where(p => delivery.Lines.Select(l => l.ProductId).Contains(p.Id)).ToListAsync(ct);
            foreach (var line in delivery.Lines)
            {
                var product = products.FirstOrDefault(item => item.Id == line.ProductId);
                // Lines whose product is not found or is not of type Stock get no ledger entry,
                // because the null from the lookup also fails this comparison.
                if (product?.Type != "Stock") continue;
                // The delivery direction decides the quantity passed to the ledger and the reason
                // recorded.
                db.StockLedger.Add(new StockLedgerEntry { Id = Guid.NewGuid(), TenantId = delivery.TenantId, CompanyId = delivery.CompanyId, BranchId = delivery.BranchId, ProductId = line.ProductId, WarehouseId = delivery.WarehouseId.Value, Quantity = DeliveryCalculator.StockQuantity(delivery.Direction, line.Quantity), Reason = DeliveryCalculator.StockReason(delivery.Direction), SourceId = delivery.Id, OccurredAt = clock.UtcNow });
            }
        }
        if (request.Action.Equals("Convert", StringComparison.OrdinalIgnoreCase))
        {
            var invoiceType = InvoiceDocType(delivery.Direction);
            // Converting needs Create permission on the invoice type as well as on the delivery.
            if (await AuthorizeAsync(db, tenant, invoiceType, "Create", permissions, ct) is { } invoiceStop) return invoiceStop;
            // The invoice starts as Draft, dated now and due 14 days later.
            var invoice = new CommercialInvoice { Id = Guid.NewGuid(), TenantId = delivery.TenantId, CompanyId = delivery.CompanyId, BranchId = delivery.BranchId, Number = await NextNumberAsync(db, delivery.TenantId, delivery.CompanyId, invoiceType, clock, ct), State = "Draft", InvoiceType = "Standard", InvoiceDate = clock.UtcNow, DueDate = clock.UtcNow.AddDays(14), CreatedAt = clock.UtcNow, UpdatedAt = clock.UtcNow };
            var converted = InvoiceSourceRules.FillFromDelivery(invoice, delivery);
            if (!converted.IsSuccess) return Results.BadRequest(converted.Error);
            if (delivery.SourceOrderId is { } linkedOrderId)
            {
                var linkedOrder = await db.Orders.AsNoTracking().FirstOrDefaultAsync(o => o.Id == linkedOrderId, ct);
                // The quotation link comes through the delivery's order, and it stays null if that
                // order is not found.
                invoice.SourceQuotationId = linkedOrder?.SourceQuoteId;
            }
            db.Invoices.Add(invoice);
            // This back-link records which invoice the delivery produced.
            delivery.ConvertedInvoiceId = invoice.Id;
            db.AuditEntries.Add(Audit(tenant, "CommercialInvoice", invoice.Id.ToString(), "Create", "Delivery", invoice.Number));
        }
        db.AuditEntries.Add(Audit(tenant, "CommercialDelivery", delivery.Id.ToString(), request.Action, previousState, delivery.State));
        await db.SaveChangesAsync(ct);
        return Results.Ok(delivery);
    }
}
