/*
 * Maps a read-only GET under /api/operating that returns one invoice with the records linked to
 * it: parties, source order, delivery and quotation, warehouse, journal entry, e-invoice,
 * stock-ledger rows, products, payments and audit trail. Only the invoice lookup goes through
 * DataScope. The linked records are then loaded by id in separate no-tracking queries, awaited one
 * after another on the same DbContext, which does not allow concurrent operations.
 */
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.EntityFrameworkCore;
using LanreRen.Core.Commercial;
using LanreRen.Core.Inventory;
using LanreRen.Core.Security;
using LanreRen.BuildingBlocks;
using LanreRen.Infrastructure;
using LanreRen.Infrastructure.Persistence;

namespace LanreRen.Host.Endpoints;

/// <summary>SAP-style operating canvas: one invoice (Document Flow gate) ⇄ the document-flow ⇄ accounting ⇄
/// outstanding chains behind it. Nothing here posts/cancels — state dispatches go through existing commands.</summary>
public static partial class OperatingEndpoints
{
    public static WebApplication MapOperatingEndpoints(this WebApplication app)
    {
        var g = app.MapGroup("/api/operating");

        // ── Document Flow gate: one invoice + its whole chain ──
        g.MapGet("/invoices/{id:guid}", async (Guid id, LanreRenDbContext db, TenantContext tenant, CancellationToken ct) =>
        {
            // The id match runs on the query that DataScope.ApplyCommercial returns for this
            // tenant, so an invoice it excludes gets the same 404 as a missing one.
            var invoice = await DataScope.ApplyCommercial(
                    db.Invoices.Include(i => i.Lines).Include(i => i.TaxCharges).Include(i => i.PaymentSchedules).AsNoTracking(),
                    tenant, i => i.CompanyId, i => i.BranchId)
                .FirstOrDefaultAsync(i => i.Id == id, ct);
            if (invoice is null) return Results.NotFound();

            // Duplicate product ids from repeated lines are harmless, since the Contains filter
            // still yields each matched product once.
            var productIds = invoice.Lines.Select(l => l.ProductId).ToList();
            var party = await db.Parties.AsNoTracking().FirstOrDefaultAsync(p => p.Id == invoice.PartyId, ct);
            // With no PayerPartyId the payer is the invoice party. With an id that matches no row,
            // payer is null rather than the party.
            var payer = invoice.PayerPartyId is { } payerId
                ? await db.Parties.AsNoTracking().FirstOrDefaultAsync(p => p.Id == payerId, ct)
                : party;
            var warehouse = invoice.WarehouseId is { } warehouseId
                ? await db.Warehouses.AsNoTracking().FirstOrDefaultAsync(w => w.Id == warehouseId, ct)
                : null;
            var journal = invoice.JournalEntryId is { } journalId
                ? await db.JournalEntries.Include(j => j.Lines).AsNoTracking().FirstOrDefaultAsync(j => j.Id == journalId, ct)
                : null;
            var eInvoice = invoice.EInvoiceId is { } eInvoiceId
                ? await db.EInvoices.AsNoTracking().FirstOrDefaultAsync(e => e.Id == eInvoiceId, ct)
                : null;
            // Rows are matched on SourceId alone, so any ledger entry carrying this invoice's id
            // is included.
            var ledger = await db.StockLedger.AsNoTracking().Where(s => s.SourceId == invoice.Id).ToListAsync(ct);
            var products = await db.Products.AsNoTracking().Where(p => productIds.Contains(p.Id)).ToListAsync(ct);
            // The audit key is a string pair (entity name, id text), so the invoice id is
            // converted before comparing. Entries come oldest first.
            var audit = await db.AuditEntries.AsNoTracking()
                .Where(a => a.Entity == nameof(CommercialInvoice) && a.RecordId == invoice.Id.ToString())
                .OrderBy(a => a.Timestamp).ToListAsync(ct);
            // A payment qualifies if any allocation targets this invoice. All of its allocations
            // are included, even those for other invoices. Newest first.
            var payments = await db.Payments.Include(p => p.Allocations).AsNoTracking()
                .Where(p => p.Allocations.Any(a => a.InvoiceId == invoice.Id))
                .OrderByDescending(p => p.PaidAt).ToListAsync(ct);
            var order = invoice.SourceOrderId is { } sourceOrderId
                ? await db.Orders.AsNoTracking().FirstOrDefaultAsync(o => o.Id == sourceOrderId, ct)
                : null;
            var delivery = invoice.SourceDeliveryId is { } sourceDeliveryId
                ? await db.Deliveries.AsNoTracking().FirstOrDefaultAsync(d => d.Id == sourceDeliveryId, ct)
                : null;
            var quote = invoice.SourceQuotationId is { } sourceQuotationId
                ? await db.Quotes.AsNoTracking().FirstOrDefaultAsync(q => q.Id == sourceQuotationId, ct)
                : null;

            // Unset optional links appear as null.
            return Results.Ok(new
            {
                invoice,
                party,
                payer,
                order,
                delivery,
                quote,
                warehouse,
                journal,
                eInvoice,
                stock_ledger = ledger,
                products,
                payments,
                activity = audit,
                next_actions = InvoiceNextActions(invoice.State)
            });
        });

        return app;
    }
}
