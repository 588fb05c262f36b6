/*
 * Serves the report catalog and runs reports under /v1/reports. A run looks up the definition by
 * id, loads the caller's tenant-scoped invoices, journal lines, stock movements, accounts and
 * payments into one in-memory snapshot, and hands it to ReportEngine.Run with the query values.
 * The date, party, account and state filters do not narrow these database loads; they reach only
 * the engine.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Commercial;
using LanreRen.Core.Reporting;
using LanreRen.Core.Security;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Host.Endpoints;

/// <summary>The Reports family. Each run snapshots the tenant's data into a <see cref="ReportSnapshot"/>
/// and asks the pure <see cref="ReportEngine"/> for rows + totals.</summary>
public static class ReportEndpoints
{
    public static void MapReports(this WebApplication app)
    {
        // RequireAuthorization on the group covers both routes below.
        var group = app.MapGroup("/v1/reports").RequireAuthorization();

        group.MapGet("", () => Results.Ok(
            ReportCatalog.All.Select(d => new
            {
                id = d.Id, screenId = d.ScreenId, nameKey = d.NameKey,
                columns = d.Columns, filters = d.Filters,
            })));

        group.MapGet("/{id}/run", async (
            string id,
            DateTimeOffset? from, DateTimeOffset? to, DateTimeOffset? asOn,
            Guid? partyId, string? account, string? state,
            LanreRenDbContext db, TenantContext tenant, CancellationToken ct) =>
        {
            var definition = ReportCatalog.Get(id);
            // An unknown id returns 404 before any data is loaded.
            if (definition is null) return Results.NotFound();

            var snapshot = await LoadSnapshotAsync(db, tenant, ct);
            var query = new ReportQuery(From: from, To: to, AsOn: asOn,
                PartyId: partyId, Account: account, State: state);
            return Results.Ok(ReportEngine.Run(definition, snapshot, query));
        });
    }

    private static async Task<ReportSnapshot> LoadSnapshotAsync(
        LanreRenDbContext db, TenantContext tenant, CancellationToken ct)
    {
        // Invoices go through the commercial scope using their company and branch ids. Lines are
        // included because each invoice's lines are copied into the snapshot below.
        var invoices = await DataScope.ApplyCommercial(
                db.Invoices
                    .AsNoTracking()
                    .Include(i => i.Lines),
                tenant, i => i.CompanyId, i => i.BranchId)
            .ToListAsync(ct);
        var partyIds = invoices.Select(i => i.PartyId).Distinct().ToList();
        // Party names are fetched in one query over the distinct party ids of the scoped invoices.
        // With no invoices this is skipped and an empty dictionary is used.
        var parties = partyIds.Count == 0
            ? new Dictionary<Guid, Core.Crm.Party>()
            : await db.Parties
                .AsNoTracking()
                .Where(p => partyIds.Contains(p.Id))
                .ToDictionaryAsync(p => p.Id, ct);

        var reportInvoices = invoices.Select(i =>
        {
            // The name falls back from the party record to BillToName, then to "—" when neither
            // exists.
            var partyName = parties.TryGetValue(i.PartyId, out var p) ? p.Name : i.BillToName ?? "—";
            return new ReportInvoice(
                i.Id, i.Number, i.Direction, i.InvoiceType, i.State,
                i.PartyId, partyName,
                i.InvoiceDate, i.DueDate, i.Total, i.TaxAmount, PaymentAllocator.OutstandingOf(i), i.Currency,
                i.Lines.Select(l => new ReportInvoiceLine(
                    l.ProductId, l.Description ?? "", l.Quantity, l.LineAmount, l.TaxAmount)).ToList());
        }).ToList();

        var entries = await DataScope.ApplyBooks(
                db.JournalEntries
                    .AsNoTracking()
                    .Include(j => j.Lines),
                tenant, j => j.CompanyId, j => j.BranchId)
            .ToListAsync(ct);
        // Flattens entries into one row per journal line, with each row repeating its entry's id,
        // number, posting time and memo.
        var journalLines = entries.SelectMany(j =>
            j.Lines.Select(l => new ReportJournalLine(
                j.Id, j.Number, j.PostedAt, j.Memo, l.AccountCode, l.Debit, l.Credit)))
            .ToList();

        var products = await DataScope.ApplyBooks(
                db.Products.AsNoTracking(),
                tenant, p => p.CompanyId, p => p.BranchId)
            .ToDictionaryAsync(p => p.Id, ct);
        // Stock rows take the product name from the scoped products dictionary. If the product is
        // not found, the product id's text is used as the name.
        var stock = (await DataScope.ApplyBooks(
                db.StockLedger.AsNoTracking(),
                tenant, s => s.CompanyId, s => s.BranchId)
            .ToListAsync(ct))
            .Select(s => new ReportStockLine(
                s.ProductId,
                products.TryGetValue(s.ProductId, out var p) ? p.Name : s.ProductId.ToString(),
                s.WarehouseId, s.Quantity, s.Reason, s.OccurredAt, s.SourceId))
            .ToList();

        // Accounts are scoped by company only, then by branch. With no tenant branch, all of the
        // company's accounts are kept; otherwise only accounts whose BranchId equals it. LocalName
        // is shown unless it is blank, in which case Name is used.
        var accounts = await DataScope.ApplyCompany(
                db.Accounts.AsNoTracking(),
                tenant, a => a.CompanyId)
            .Where(a => tenant.BranchId == null ||
                        a.BranchId == tenant.BranchId)
            .Select(a => new ReportAccount(
                a.Code,
                a.LocalCode,
                a.Type,
                string.IsNullOrWhiteSpace(a.LocalName) ? a.Name : a.LocalName))
            .ToListAsync(ct);

        // Payments are projected inside the database query, so only the listed fields are read.
        var payments = await DataScope.ApplyCommercial(
                db.Payments.AsNoTracking(),
                tenant, p => p.CompanyId, p => p.BranchId)
            .Select(p => new ReportPayment(
                p.Id, p.Number, p.Direction, p.State, p.PartyId,
                p.Amount, p.Currency, p.PaidAt))
            .ToListAsync(ct);

        return new ReportSnapshot(reportInvoices, journalLines, stock, accounts, payments);
    }
}
