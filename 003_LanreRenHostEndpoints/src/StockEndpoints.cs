/*
 * Maps authenticated endpoints under /v1 for reading stock balances and for creating, listing,
 * editing and posting stock entry documents. Each query goes through ApplyBooks on company and
 * branch, so callers see only rows in their own books. Creating and editing follow the same steps:
 * build a new draft or reload an existing entry, let Apply copy the request fields and rebuild the
 * lines, check the result with StockEntryRules.Normalize, then save. Posting first runs the period
 * guard, then StockEntryRules.Post produces ledger rows, which are saved with the entry in one
 * SaveChangesAsync.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.DocType;
using LanreRen.Core.Inventory;
using LanreRen.Core.Security;
using LanreRen.Infrastructure.Persistence;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Host.Endpoints;

public static class StockEndpoints
{
    public static void MapStock(this WebApplication app)
    {
        var v1 = app.MapGroup("/v1").RequireAuthorization();

        // When asOn is omitted, the balance is taken as of the current UTC time.
        v1.MapGet("/stock/balance", async (DateTimeOffset? asOn, Guid? warehouseId,
                LanreRenDbContext db, TenantContext tenant, CancellationToken ct) =>
        {
            var when = asOn ?? DateTimeOffset.UtcNow;
            // The query filters only by books. Date and warehouse filtering happen later in
            // BalanceAsOn, so every ledger row visible to the caller is loaded into memory.
            var entries = await db.StockLedger.AsNoTracking()
                .ApplyBooks(tenant, s => s.CompanyId, s => s.BranchId)
                .ToListAsync(ct);
            var balances = StockEntryRules.BalanceAsOn(entries, when, warehouseId);
            return Results.Ok(new
            {
                asOn = when,
                warehouseId,
                balances = balances.Select(b => new { warehouseId = b.WarehouseId, productId = b.ProductId, quantity = b.Qty })
            });
        }).WithOpenApi();

        v1.MapGet("/stock-entries", async (LanreRenDbContext db, TenantContext tenant, CancellationToken ct) =>
        {
            var docs = await db.StockEntries.AsNoTracking().Include(e => e.Lines)
                .ApplyBooks(tenant, e => e.CompanyId, e => e.BranchId)
                .OrderByDescending(e => e.CreatedAt)
                .ToListAsync(ct);
            return Results.Ok(docs);
        }).WithOpenApi();

        v1.MapGet("/stock-entries/{id:guid}", async (Guid id, LanreRenDbContext db, TenantContext tenant, CancellationToken ct) =>
        {
            var doc = await db.StockEntries.AsNoTracking().Include(e => e.Lines)
                .ApplyBooks(tenant, e => e.CompanyId, e => e.BranchId)
                .FirstOrDefaultAsync(e => e.Id == id, ct);
            return doc is null ? Results.NotFound() : Results.Ok(doc);
        }).WithOpenApi();

        v1.MapPost("/stock-entries", async (StockEntryWriteRequest request, LanreRenDbContext db,
                TenantContext tenant, IClock clock, CancellationToken ct) =>
        {
            // NewEntry reads TenantId and CompanyId with .Value, so this check must run before it.
            // A context missing either value gets 401.
            if (tenant.TenantId is null || tenant.CompanyId is null) return Results.Unauthorized();

            var entry = NewEntry(tenant, clock);
            Apply(entry, request);
            // The number is assigned before validation. If Normalize fails, the request returns
            // 400 without saving, so the sequence increment is not stored either.
            entry.Number = await NextNumberAsync(db, tenant.TenantId.Value, tenant.CompanyId.Value, clock, ct);

            var validated = StockEntryRules.Normalize(entry);
            if (!validated.IsSuccess) return Results.BadRequest(new { error = validated.Error!.Value.Message });

            db.StockEntries.Add(entry);
            await db.SaveChangesAsync(ct);
            return Results.Created($"/v1/stock-entries/{entry.Id}", entry);
        }).WithOpenApi();

        v1.MapPatch("/stock-entries/{id:guid}", async (Guid id, StockEntryWriteRequest request, LanreRenDbContext db,
                TenantContext tenant, CancellationToken ct) =>
        {
            var entry = await db.StockEntries.Include(e => e.Lines)
                .ApplyBooks(tenant, e => e.CompanyId, e => e.BranchId)
                .FirstOrDefaultAsync(e => e.Id == id, ct);
            if (entry is null) return Results.NotFound();
            // Only the "Posted" state blocks edits. Entries in any other state can be changed.
            if (entry.State == "Posted") return Results.Conflict(new { error = "Posted stock entries cannot be edited." });

            // The old lines are marked for deletion before Apply replaces the collection with new
            // lines that have new Ids. A PATCH therefore replaces the whole line set, and a
            // request without Lines leaves the entry with none.
            db.StockEntryLines.RemoveRange(entry.Lines);
            entry.Lines.Clear();
            Apply(entry, request);

            var validated = StockEntryRules.Normalize(entry);
            if (!validated.IsSuccess) return Results.BadRequest(new { error = validated.Error!.Value.Message });

            await db.SaveChangesAsync(ct);
            return Results.Ok(entry);
        }).WithOpenApi();

        v1.MapPost("/stock-entries/{id:guid}/post", async (Guid id, LanreRenDbContext db,
                TenantContext tenant, IClock clock, CancellationToken ct) =>
        {
            var entry = await db.StockEntries.Include(e => e.Lines)
                .ApplyBooks(tenant, e => e.CompanyId, e => e.BranchId)
                .FirstOrDefaultAsync(e => e.Id == id, ct);
            if (entry is null) return Results.NotFound();

            // A non-null result from the period guard is returned unchanged, and nothing is
            // posted.
            var blocked = await PeriodGuard.RejectIfClosedAsync(db, entry.CompanyId, entry.EntryDate, ct,
                entry.BranchId);
            if (blocked is not null) return blocked;

            // On failure the response is 409. On success, Value holds the ledger rows, which are
            // saved together with the entry changes made by Post.
            var posted = StockEntryRules.Post(entry, clock.UtcNow);
            if (!posted.IsSuccess) return Results.Conflict(new { error = posted.Error!.Value.Message });

            db.StockLedger.AddRange(posted.Value!);
            await db.SaveChangesAsync(ct);
            return Results.Ok(new { entry, ledgerRows = posted.Value.Count });
        }).WithOpenApi();
    }

    /// <summary>
    /// A new entry starts as "Draft", with both EntryDate and CreatedAt set to the clock's current
    /// time. Callers must have checked TenantId and CompanyId first.
    /// </summary>
    private static StockEntry NewEntry(TenantContext tenant, IClock clock) => new()
    {
        Id = Guid.NewGuid(),
        TenantId = tenant.TenantId!.Value,
        CompanyId = tenant.CompanyId!.Value,
        BranchId = tenant.BranchId,
        State = "Draft",
        EntryDate = clock.UtcNow,
        CreatedAt = clock.UtcNow
    };

    private static void Apply(StockEntry entry, StockEntryWriteRequest request)
    {
        // Kind and Memo keep their current values when the request leaves them null. WarehouseId
        // and EntryDate change only when supplied. ToWarehouseId is always overwritten, so a null
        // clears it.
        entry.Kind = request.Kind ?? entry.Kind;
        if (request.WarehouseId is { } wh) entry.WarehouseId = wh;
        entry.ToWarehouseId = request.ToWarehouseId;
        entry.Memo = request.Memo ?? entry.Memo;
        if (request.EntryDate is { } ed) entry.EntryDate = ed;

        entry.Lines = (request.Lines ?? [])
            .Select(line => new StockEntryLine
            {
                Id = Guid.NewGuid(),
                StockEntryId = entry.Id,
                ProductId = line.ProductId,
                Quantity = line.Quantity,
                Notes = line.Notes
            })
            .ToList();
    }

    /// <summary>
    /// Keeps one counter per company and year for "stock.entry", creating it at zero when it is
    /// missing. The increment is only tracked here and is stored by the caller's SaveChangesAsync.
    /// For example, with LastNumber at 41 the counter becomes 42 and the result ends in "-00042".
    /// Values above 99999 print with more digits.
    /// </summary>
    private static async Task<string> NextNumberAsync(LanreRenDbContext db, Guid tenantId, Guid companyId,
        IClock clock, CancellationToken ct)
    {
        var year = clock.UtcNow.Year;
        var sequence = await db.NumberSequences
            .FirstOrDefaultAsync(s => s.CompanyId == companyId && s.DocType == "stock.entry" && s.Year == year, ct);
        if (sequence is null)
        {
            sequence = new DocumentNumberSequence
            {
                Id = Guid.NewGuid(), TenantId = tenantId, CompanyId = companyId,
                DocType = "stock.entry", Year = year, LastNumber = 0
            };
            db.NumberSequences.Add(sequence);
        }

        sequence.LastNumber += 1;
        return $"SE-{year}-{sequence.LastNumber:00000}";
    }
}
