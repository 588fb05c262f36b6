/*
 * Registers authenticated /v1 HTTP endpoints for a bank statement reconciliation board. Each
 * handler loads a reconciliation through FindAsync, passes it to BankReconciliationRules for
 * validation or state changes, and calls SaveChangesAsync only when that rule reports success.
 * Creation fills the row from the request, draws a yearly document number, then normalizes it.
 * Statement lines are added, matched to or unmatched from payments, and finally submitted. Once
 * State is "Submitted", edits and new lines are refused with 409.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Commercial;
using LanreRen.Core.DocType;
using LanreRen.Core.Masters;
using LanreRen.Core.Security;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Host.Endpoints;

/// Bank Statement Reconciliation: a board that matches a
/// bank statement's lines against BOOK - the tenant's own cash/bank Payments
/// (already posted to the ledger elsewhere; this module never posts
/// accounting). Matching here is workspace-internal only - the PaymentId column
/// simply stores the CommercialPayment id being matched.
public static class BankRecEndpoints
{
    public static void MapBankRec(this WebApplication app)
    {
        var group = app.MapGroup("/v1").RequireAuthorization();

        group.MapGet("/bank-reconciliations", async (LanreRenDbContext db, TenantContext tenant, CancellationToken ct) =>
        {
            // The list is limited to the caller's company and branch through Scoped, with lines
            // included and the newest statement date first.
            var rows = await Scoped(db.BankReconciliations.AsNoTracking().Include(r => r.Lines), tenant)
                .OrderByDescending(r => r.StatementDate).ToListAsync(ct);
            return Results.Ok(rows);
        });

        group.MapGet("/bank-reconciliations/{id:guid}", async (Guid id, LanreRenDbContext db, TenantContext tenant, CancellationToken ct) =>
        {
            var row = await FindAsync(db, id, tenant, ct);
            return row is null ? Results.NotFound() : Results.Ok(row);
        });

        // Unmatched BOOK entries: posted payments matching the cash book's
        // AccountCode (a book with no AccountCode passes any posted payment),
        // excluding ones already taken by any reconciliation line anywhere
        // in the tenant.
        group.MapGet("/bank-reconciliations/{id:guid}/unmatched-payments", async (Guid id, LanreRenDbContext db, TenantContext tenant, CancellationToken ct) =>
        {
            var row = await FindAsync(db, id, tenant, ct);
            if (row is null) return Results.NotFound();
            var book = await db.CashBooks.AsNoTracking().FirstOrDefaultAsync(b => b.Id == row.CashBookId, ct);
            // Payment ids already held by reconciliation lines are loaded into a list first. The
            // payment query then excludes them with Contains.
            var taken = await db.BankReconciliationLines.AsNoTracking()
                .Where(l => l.PaymentId != null)
                .Select(l => l.PaymentId!.Value).ToListAsync(ct);
            var payments = await DataScope.ApplyBooks(db.Payments.AsNoTracking(), tenant, p => p.CompanyId, p => p.BranchId)
                .Where(p => p.State == "Posted" && !taken.Contains(p.Id))
                .OrderByDescending(p => p.PaidAt).ToListAsync(ct);
            // The account filter runs on the loaded list, in memory. A payment passes if it has no
            // AccountCode, if its code equals the book's code ignoring case, or if both codes give
            // equal AccountNumbering.LocalOf results. When the book is missing or has a blank
            // code, every loaded payment is kept.
            if (!string.IsNullOrWhiteSpace(book?.AccountCode))
            {
                payments = payments.Where(p => string.IsNullOrWhiteSpace(p.AccountCode)
                    || string.Equals(p.AccountCode, book.AccountCode, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(AccountNumbering.LocalOf(p.AccountCode), AccountNumbering.LocalOf(book.AccountCode), StringComparison.OrdinalIgnoreCase)).ToList();
            }
            // Only a fixed set of payment fields is returned, not the full entity.
            return Results.Ok(payments.Select(p => new { p.Id, p.Number, p.Direction, p.Amount, p.Currency, p.AccountCode, p.PaidAt }));
        });

        group.MapPost("/bank-reconciliations", async (BankRecWriteRequest request, LanreRenDbContext db, TenantContext tenant, IClock clock, CancellationToken ct) =>
        {
            // A new row needs both a tenant id and a company id. BranchId may stay null.
            if (tenant.TenantId is null || tenant.CompanyId is null)
                return Results.Unauthorized();

            var row = new BankReconciliation
            {
                Id = Guid.NewGuid(),
                TenantId = tenant.TenantId.Value,
                CompanyId = tenant.CompanyId.Value,
                BranchId = tenant.BranchId,
                CreatedAt = clock.UtcNow
            };
            Apply(row, request);
            // The number is drawn before Normalize runs. If validation fails, the handler returns
            // without SaveChangesAsync, so this request does not store the sequence increment.
            row.Number = await NextNumberAsync(db, tenant.TenantId.Value, tenant.CompanyId.Value, clock, ct);
            var normalized = BankReconciliationRules.Normalize(row);
            if (!normalized.IsSuccess)
                return Results.BadRequest(new { error = normalized.Error!.Value.Message });

            db.BankReconciliations.Add(row);
            // This single save writes both the new reconciliation and the new or incremented
            // number sequence.
            await db.SaveChangesAsync(ct);
            return Results.Created($"/v1/bank-reconciliations/{row.Id}", row);
        });

        group.MapPatch("/bank-reconciliations/{id:guid}", async (Guid id, BankRecWriteRequest request, LanreRenDbContext db, TenantContext tenant, CancellationToken ct) =>
        {
            var row = await FindAsync(db, id, tenant, ct);
            if (row is null) return Results.NotFound();
            if (row.State == "Submitted")
                return Results.Conflict(new { error = "Submitted reconciliations cannot be edited." });

            // Apply is a partial update, so only the fields supplied in the request change on the
            // row.
            Apply(row, request);
            var normalized = BankReconciliationRules.Normalize(row);
            if (!normalized.IsSuccess)
                return Results.BadRequest(new { error = normalized.Error!.Value.Message });

            await db.SaveChangesAsync(ct);
            return Results.Ok(row);
        });

        group.MapPost("/bank-reconciliations/{id:guid}/lines",
            async (Guid id, BankRecLineRequest request, LanreRenDbContext db, TenantContext tenant, CancellationToken ct) =>
        {
            var row = await FindAsync(db, id, tenant, ct);
            if (row is null) return Results.NotFound();
            if (row.State == "Submitted")
                return Results.Conflict(new { error = "Submitted reconciliations cannot gain lines." });

            var line = new BankReconciliationLine
            {
                Id = Guid.NewGuid(),
                ReconciliationId = row.Id,
                LineDate = request.LineDate ?? row.StatementDate,
                Amount = request.Amount,
                Memo = request.Memo ?? string.Empty
            };
            var normalized = BankReconciliationRules.NormalizeLine(line);
            if (!normalized.IsSuccess)
                return Results.BadRequest(new { error = normalized.Error!.Value.Message });

            db.BankReconciliationLines.Add(line);
            await db.SaveChangesAsync(ct);
            // The reconciliation is reloaded so the response contains the full line list,
            // including the new line.
            return Results.Created($"/v1/bank-reconciliations/{row.Id}", await FindAsync(db, id, tenant, ct));
        });

        group.MapPost("/bank-reconciliations/{id:guid}/lines/{lineId:guid}/match",
            async (Guid id, Guid lineId, BankRecMatchRequest request, LanreRenDbContext db, TenantContext tenant, CancellationToken ct) =>
        {
            var row = await FindAsync(db, id, tenant, ct);
            if (row is null) return Results.NotFound();
            var line = row.Lines.FirstOrDefault(l => l.Id == lineId);
            if (line is null) return Results.NotFound();
            // This payment query is tracked, unlike the one in unmatched-payments, so
            // SaveChangesAsync below persists any changes Match makes to the payment.
            var payment = await DataScope.ApplyBooks(db.Payments, tenant, p => p.CompanyId, p => p.BranchId)
                .FirstOrDefaultAsync(p => p.Id == request.PaymentId, ct);
            if (payment is null) return Results.NotFound();
            // The current line is left out of the taken set. Matching a line again to the payment
            // it already holds is then not reported as taken.
            var takenIds = await db.BankReconciliationLines.AsNoTracking()
                .Where(l => l.PaymentId != null && l.Id != lineId)
                .Select(l => l.PaymentId!.Value).ToListAsync(ct);

            var result = BankReconciliationRules.Match(row, line, payment, takenIds);
            if (!result.IsSuccess)
            {
                // Rule error codes map to HTTP statuses: "FORBIDDEN" gives 403, "CONFLICT" gives
                // 409, and any other code gives 400.
                var statusCode = result.Error!.Value.Code switch { "FORBIDDEN" => 403, "CONFLICT" => 409, _ => 400 };
                return Results.Json(new { error = result.Error!.Value.Message }, statusCode: statusCode);
            }
            await db.SaveChangesAsync(ct);
            return Results.Ok(row);
        });

        group.MapPost("/bank-reconciliations/{id:guid}/lines/{lineId:guid}/unmatch",
            async (Guid id, Guid lineId, LanreRenDbContext db, TenantContext tenant, CancellationToken ct) =>
        {
            var row = await FindAsync(db, id, tenant, ct);
            if (row is null) return Results.NotFound();
            var line = row.Lines.FirstOrDefault(l => l.Id == lineId);
            if (line is null) return Results.NotFound();

            // Every Unmatch failure is answered with 409, whatever its error code.
            var result = BankReconciliationRules.Unmatch(row, line);
            if (!result.IsSuccess)
                return Results.Conflict(new { error = result.Error!.Value.Message });

            await db.SaveChangesAsync(ct);
            return Results.Ok(row);
        });

        group.MapPost("/bank-reconciliations/{id:guid}/submit", async (Guid id, LanreRenDbContext db, TenantContext tenant, CancellationToken ct) =>
        {
            var row = await FindAsync(db, id, tenant, ct);
            if (row is null) return Results.NotFound();

            // Submit failures return 400. On success the tracked row's changes are saved and
            // returned.
            var result = BankReconciliationRules.Submit(row);
            if (!result.IsSuccess)
                return Results.BadRequest(new { error = result.Error!.Value.Message });

            await db.SaveChangesAsync(ct);
            return Results.Ok(row);
        });
    }

    /// <summary>
    /// Applies the caller's company and branch scope to a reconciliation query for the list
    /// endpoint.
    /// </summary>
    private static IQueryable<BankReconciliation> Scoped(IQueryable<BankReconciliation> query, TenantContext tenant)
        => DataScope.ApplyBooks(query, tenant, r => r.CompanyId, r => r.BranchId);

    /// <summary>
    /// Loads a tracked reconciliation with its lines, then checks company and branch scope on the
    /// loaded row. A row outside scope returns null, so callers answer 404, the same as for an
    /// unknown id.
    /// </summary>
    private static async Task<BankReconciliation?> FindAsync(LanreRenDbContext db, Guid id, TenantContext tenant, CancellationToken ct)
    {
        var row = await db.BankReconciliations.Include(r => r.Lines).FirstOrDefaultAsync(r => r.Id == id, ct);
        if (row is null) return null;
        return DataScope.OutsideBooks(row.CompanyId, row.BranchId, tenant) ? null : row;
    }

    /// <summary>
    /// Copies only the request fields that are non-null. For Memo, only null is skipped, so an
    /// empty string clears the memo.
    /// </summary>
    private static void Apply(BankReconciliation row, BankRecWriteRequest request)
    {
        if (request.CashBookId is { } cashBookId) row.CashBookId = cashBookId;
        if (request.StatementDate is { } date) row.StatementDate = date;
        if (request.StatementBalance is { } balance) row.StatementBalance = balance;
        if (request.Memo is not null) row.Memo = request.Memo;
    }

    /// <summary>
    /// Keeps one counter per company, doc type "bank.reconciliation" and UTC calendar year. A
    /// missing counter is created at 0, so the first number of a year is 1.
    /// </summary>
    private static async Task<string> NextNumberAsync(LanreRenDbContext db, Guid tenantId, Guid companyId, IClock clock, CancellationToken ct)
    {
        var year = clock.UtcNow.Year;
        var sequence = await db.NumberSequences.FirstOrDefaultAsync(
            s => s.CompanyId == companyId && s.DocType == "bank.reconciliation" && s.Year == year, ct);
        if (sequence is null)
        {
            sequence = new DocumentNumberSequence
            {
                Id = Guid.NewGuid(),
                TenantId = tenantId,
                CompanyId = companyId,
                DocType = "bank.reconciliation",
                Year = year,
                LastNumber = 0
            };
            db.NumberSequences.Add(sequence);
        }
        sequence.LastNumber += 1;
        // LastNumber is padded to at least five digits. For example, the third reconciliation in
        // year Y becomes BR-Y-00003.
        return $"BR-{year}-{sequence.LastNumber:00000}";
    }
}
