/*
 * Removes one company's transactional records while leaving other tables untouched. It first reads
 * the ids of each header table. It then loads and marks for removal the child rows that point at
 * those ids, the headers themselves, the stock ledger, CRM records and documents. Finally it adds
 * an audit entry and commits everything with a single save, returning per-table deletion counts.
 */
using LanreRen.Accounting;
using LanreRen.Core.Audit;
using LanreRen.Core.Commercial;
using LanreRen.Core.Crm;
using LanreRen.Core.DocType;
using LanreRen.Core.EInvoice;
using LanreRen.Core.Inventory;
using LanreRen.Core.Masters;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Operations;

/// <summary>
/// Deletes transactional data while keeping master data (الأصناف, العملاء, الموردون, الفروع و...).
/// </summary>
public static class OperationalDataPurger
{
    /// <summary>
    /// Every query filters by companyId alone. tenantId and the nullable actorUserId are only
    /// copied into the audit record.
    /// </summary>
    public static async Task<object> PurgeAsync(
        LanreRenDbContext db, Guid tenantId, Guid companyId, Guid? actorUserId,
        CancellationToken ct = default)
    {
        // Collect parent ids first so child rows can be matched against them.
        var invoiceIds = await db.Invoices.Where(x => x.CompanyId == companyId).Select(x => x.Id).ToListAsync(ct);
        // Each id list is held in memory. The later Contains calls become IN filters over it, and
        // an empty list matches no child rows.
        var paymentIds = await db.Payments.Where(x => x.CompanyId == companyId).Select(x => x.Id).ToListAsync(ct);
        var quoteIds   = await db.Quotes.Where(x => x.CompanyId == companyId).Select(x => x.Id).ToListAsync(ct);
        var orderIds   = await db.Orders.Where(x => x.CompanyId == companyId).Select(x => x.Id).ToListAsync(ct);
        var deliveryIds= await db.Deliveries.Where(x => x.CompanyId == companyId).Select(x => x.Id).ToListAsync(ct);
        var requestIds = await db.MaterialRequests.Where(x => x.CompanyId == companyId).Select(x => x.Id).ToListAsync(ct);
        var stockIds   = await db.StockEntries.Where(x => x.CompanyId == companyId).Select(x => x.Id).ToListAsync(ct);
        var bankIds    = await db.BankReconciliations.Where(x => x.CompanyId == companyId).Select(x => x.Id).ToListAsync(ct);
        var journalIds = await db.JournalEntries.Where(x => x.CompanyId == companyId).Select(x => x.Id).ToListAsync(ct);

        // Keys are the names passed to Wipe. A table with no matching rows gets no entry, so a
        // company with nothing to purge yields an empty dictionary and a total of 0.
        var counts = new Dictionary<string, int>();
        // Loads the matching rows and marks them for removal; changes are saved once at the end.
        async Task Wipe<T>(string name, IQueryable<T> query) where T : class
        {
            var items = await query.ToListAsync(ct);
            // Returning early keeps zero counts out of the dictionary.
            if (items.Count == 0) return;
            db.RemoveRange(items);
            // Each name is passed to Wipe only once, so this assignment never overwrites an
            // earlier count.
            counts[name] = items.Count;
        }

        // Children first
        await Wipe("invoiceTaxCharges",      db.InvoiceTaxCharges.Where(x => invoiceIds.Contains(x.InvoiceId)));
        // These queries run against the database, which still holds every row because nothing has
        // been saved yet.
        await Wipe("invoiceSchedules",       db.InvoicePaymentSchedules.Where(x => invoiceIds.Contains(x.InvoiceId)));
        await Wipe("invoiceLines",           db.InvoiceLines.Where(x => invoiceIds.Contains(x.InvoiceId)));
        await Wipe("paymentAllocations",     db.PaymentAllocations.Where(x => paymentIds.Contains(x.PaymentId)));
        await Wipe("quoteLines",             db.QuoteLines.Where(x => quoteIds.Contains(x.QuoteId)));
        await Wipe("orderLines",             db.OrderLines.Where(x => orderIds.Contains(x.OrderId)));
        await Wipe("deliveryLines",          db.DeliveryLines.Where(x => deliveryIds.Contains(x.DeliveryId)));
        await Wipe("requestLines",           db.MaterialRequestLines.Where(x => requestIds.Contains(x.RequestId)));
        await Wipe("stockEntryLines",        db.StockEntryLines.Where(x => stockIds.Contains(x.StockEntryId)));
        await Wipe("bankReconciliationLines",db.BankReconciliationLines.Where(x => bankIds.Contains(x.ReconciliationId)));
        await Wipe("journalLines",           db.JournalLines.Where(x => journalIds.Contains(x.JournalEntryId)));
        // Electronic invoices are matched by company directly, not through the collected invoice
        // ids.
        await Wipe("eInvoices",              db.EInvoices.Where(x => x.CompanyId == companyId));

        // Headers
        await Wipe("invoices",     db.Invoices.Where(x => x.CompanyId == companyId));
        // Header rows are still returned here even though their children are already marked,
        // because removals stay pending until the final save.
        await Wipe("payments",     db.Payments.Where(x => x.CompanyId == companyId));
        await Wipe("quotes",       db.Quotes.Where(x => x.CompanyId == companyId));
        await Wipe("orders",       db.Orders.Where(x => x.CompanyId == companyId));
        await Wipe("deliveries",   db.Deliveries.Where(x => x.CompanyId == companyId));
        await Wipe("requests",     db.MaterialRequests.Where(x => x.CompanyId == companyId));
        await Wipe("stockEntries", db.StockEntries.Where(x => x.CompanyId == companyId));
        // The stock ledger is removed by company with no separate line table.
        await Wipe("stockLedger",  db.StockLedger.Where(x => x.CompanyId == companyId));
        await Wipe("bankReconciliations", db.BankReconciliations.Where(x => x.CompanyId == companyId));
        await Wipe("journals",     db.JournalEntries.Where(x => x.CompanyId == companyId));

        // CRM and documents.
        await Wipe("crmOpportunities", db.CrmOpportunities.Where(x => x.CompanyId == companyId));
        await Wipe("crmLeads",         db.CrmLeads.Where(x => x.CompanyId == companyId));
        // Documents are the last table wiped before the audit record is added.
        await Wipe("documents",        db.Documents.Where(x => x.CompanyId == companyId));

        // The audit entry joins the same pending change set, so it is written in the same
        // SaveChangesAsync call as the deletions.
        db.AuditEntries.Add(new AuditEntry
        {
            Id = Guid.NewGuid(),
            TenantId = tenantId,
            CompanyId = companyId,
            UserId = actorUserId,
            Action = "purge.transactions",
            Entity = "Company",
            RecordId = companyId.ToString("N"),
            NewValue = "حذف الحركات مع الإبقاء على البيانات الأساسية",
            Timestamp = DateTimeOffset.UtcNow,
        });

        // All removals and the audit insert are committed by this one call; nothing earlier writes
        // to the database.
        await db.SaveChangesAsync(ct);
        // For example, 3 invoices with 5 lines gives counts {invoiceLines: 5, invoices: 3} and
        // total 8.
        return new { counts, total = counts.Values.Sum() };
    }
}
