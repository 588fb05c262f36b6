using LanreRen.Accounting;
using LanreRen.BuildingBlocks;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

/// <summary>
/// Ties a year demo pack's posted invoices to the ledger: each posted invoice under the pack's
/// prefix that has no journal yet gets one, so the demo's books balance with its documents.
/// </summary>
public static class ActivityYearDemoAccountingLink
{
    public static async Task<int> EnsureAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        string docPrefix,
        CancellationToken ct)
    {
        var invoices = await db.Invoices
            .Where(i => i.CompanyId == request.CompanyId
                        && i.Number.StartsWith(docPrefix)
                        && i.State == "Posted"
                        && i.JournalEntryId == null)
            .ToListAsync(ct);
        if (invoices.Count == 0)
            return 0;

        var events = new AccountingEventPostingService();
        var journal = new JournalPostingService();
        var clock = new SystemClock();
        var linked = 0;
        foreach (var invoice in invoices)
        {
            // The pack's invoices move no stock, so only the revenue/expense and tax sides post.
            // Subtotal is taken as total less tax so freight or charges still balance.
            var draft = events.FromInvoice(new InvoiceFacts
            {
                Direction = invoice.Direction,
                Subtotal = invoice.Total - invoice.TaxAmount,
                TaxAmount = invoice.TaxAmount,
                Total = invoice.Total,
                AffectsStock = false,
                CogsAmount = 0m,
                Memo = invoice.Number,
                InvoiceType = invoice.InvoiceType
            });
            // An invoice that cannot post (zero total, unknown direction) stays unlinked.
            if (!draft.IsSuccess)
                continue;

            var posted = journal.Post(request.TenantId, request.CompanyId, request.AdminUserId,
                $"JV-{invoice.Number}", draft.Value, clock, invoice.BranchId);
            if (!posted.IsSuccess)
                continue;

            // The entry is dated with its invoice, so the year demo's ledger spreads over the year.
            var entry = posted.Value;
            entry.PostedAt = invoice.InvoiceDate;
            db.JournalEntries.Add(entry);
            invoice.JournalEntryId = entry.Id;
            linked++;
        }

        await db.SaveChangesAsync(ct);
        return linked;
    }
}
