/*
 * Records factoring invoices and operational-risk loss events, moves them between statuses, and
 * builds two read-only summaries across finance activities. Each method that changes data works on
 * the DbContext the caller passes in. It checks its input, changes one row and saves at once. It
 * returns a Result holding either the row or a failure code: VALIDATION for a bad value or state,
 * NOT_FOUND for a missing row. The two static methods read contracts to total each activity's
 * book, or reconcile each lending activity's subledger against the GL.
 */
using LanreRen.Accounting;
using LanreRen.BuildingBlocks;
using LanreRen.Core.Finance;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Finance;

/// <summary>Additional first-class activity services (factoring, op-risk, truth, group rollup).</summary>
public sealed class FinanceVerticalServices
{
    public async Task<Result<FinFactoringInvoice>> RegisterFactoringInvoiceAsync(
        LanreRenDbContext db,
        Guid tenantId,
        Guid companyId,
        Guid partyId,
        Guid? applicationId,
        string invoiceNumber,
        decimal faceAmount,
        DateOnly dueDate,
        IClock clock,
        CancellationToken ct = default)
    {
        // Zero and negative amounts are both rejected, so a face amount of 0 fails.
        if (faceAmount <= 0)
        {
            return Result.Fail<FinFactoringInvoice>("VALIDATION", "Face amount must be positive.");
        }

        // The application is checked only when an id is supplied. It must exist and carry the
        // factoring activity code, so an application from another activity also returns NOT_FOUND.
        if (applicationId is { } aid)
        {
            var app = await db.FinApplications.FirstOrDefaultAsync(a => a.Id == aid && a.ActivityCode == "factoring", ct);
            if (app is null)
            {
                return Result.Fail<FinFactoringInvoice>("NOT_FOUND", "Factoring application not found.");
            }
        }

        // Status is not set here, so a new invoice starts with whatever default the entity
        // defines.
        var row = new FinFactoringInvoice
        {
            Id = Guid.NewGuid(),
            TenantId = tenantId,
            CompanyId = companyId,
            ActivityCode = "factoring",
            PartyId = partyId,
            ApplicationId = applicationId,
            InvoiceNumber = invoiceNumber.Trim(),
            FaceAmount = faceAmount,
            DueDate = dueDate,
            CreatedAt = clock.UtcNow
        };
        db.FinFactoringInvoices.Add(row);
        // Saving right away also commits any other pending changes already tracked on the same
        // context.
        await db.SaveChangesAsync(ct);
        return Result.Ok(row);
    }

    public async Task<Result<FinFactoringInvoice>> DisputeFactoringInvoiceAsync(
        LanreRenDbContext db,
        Guid invoiceId,
        string reason,
        CancellationToken ct = default)
    {
        var row = await db.FinFactoringInvoices.FirstOrDefaultAsync(i => i.Id == invoiceId, ct);
        if (row is null)
        {
            return Result.Fail<FinFactoringInvoice>("NOT_FOUND", "Invoice not found.");
        }

        // A Disputed invoice can be disputed again, and then the new reason overwrites the old
        // one.
        if (row.Status is not ("Open" or "Disputed"))
        {
            return Result.Fail<FinFactoringInvoice>("VALIDATION", "Invoice is not open for dispute.");
        }

        row.Status = "Disputed";
        row.DisputeReason = reason.Trim();
        await db.SaveChangesAsync(ct);
        return Result.Ok(row);
    }

    public async Task<Result<FinFactoringInvoice>> ResolveFactoringInvoiceAsync(
        LanreRenDbContext db,
        Guid invoiceId,
        string outcome,
        CancellationToken ct = default)
    {
        var row = await db.FinFactoringInvoices.FirstOrDefaultAsync(i => i.Id == invoiceId, ct);
        if (row is null)
        {
            return Result.Fail<FinFactoringInvoice>("NOT_FOUND", "Invoice not found.");
        }

        if (row.Status is not ("Open" or "Disputed"))
        {
            return Result.Fail<FinFactoringInvoice>("VALIDATION", "Invoice is not open for resolution.");
        }

        var o = outcome.Trim();
        // Only the word Recourse, in any case and after trimming, gives Recourse. For example, "
        // recourse " becomes Recourse, while "paid" or an empty string becomes Resolved.
        row.Status = string.Equals(o, "Recourse", StringComparison.OrdinalIgnoreCase) ? "Recourse" : "Resolved";
        // Recourse keeps the dispute reason on the row. Resolved clears it.
        if (row.Status == "Resolved")
        {
            row.DisputeReason = null;
        }

        await db.SaveChangesAsync(ct);
        return Result.Ok(row);
    }

    public async Task<Result<FinOpRiskLossEvent>> RecordOpRiskLossAsync(
        LanreRenDbContext db,
        Guid tenantId,
        Guid companyId,
        string category,
        string description,
        decimal grossLoss,
        decimal netLoss,
        DateOnly occurredOn,
        IClock clock,
        CancellationToken ct = default)
    {
        // Zero losses are allowed, and net loss is not compared with gross loss.
        if (grossLoss < 0 || netLoss < 0)
        {
            return Result.Fail<FinOpRiskLossEvent>("VALIDATION", "Loss amounts must be non-negative.");
        }

        var row = new FinOpRiskLossEvent
        {
            Id = Guid.NewGuid(),
            TenantId = tenantId,
            CompanyId = companyId,
            ActivityCode = "operational_risk",
            Category = string.IsNullOrWhiteSpace(category) ? "Process" : category.Trim(),
            Description = description.Trim(),
            GrossLoss = grossLoss,
            NetLoss = netLoss,
            OccurredOn = occurredOn,
            RecordedAt = clock.UtcNow
        };
        db.FinOpRiskLossEvents.Add(row);
        await db.SaveChangesAsync(ct);
        return Result.Ok(row);
    }

    public async Task<Result<FinOpRiskLossEvent>> CloseOpRiskLossAsync(
        LanreRenDbContext db,
        Guid eventId,
        CancellationToken ct = default)
    {
        var row = await db.FinOpRiskLossEvents.FirstOrDefaultAsync(e => e.Id == eventId, ct);
        if (row is null)
        {
            return Result.Fail<FinOpRiskLossEvent>("NOT_FOUND", "Loss event not found.");
        }

        // Any status other than Open gets the already-closed message, even a status other than
        // Closed.
        if (row.Status != "Open")
        {
            return Result.Fail<FinOpRiskLossEvent>("VALIDATION", "Loss event is already closed.");
        }

        row.Status = "Closed";
        await db.SaveChangesAsync(ct);
        return Result.Ok(row);
    }

    public static async Task<GroupPortfolioRollup> GroupPortfolioRollupAsync(
        LanreRenDbContext db,
        Guid companyId,
        IClock clock,
        CancellationToken ct)
    {
        // The dedicated activity codes are read first so that the contract query can filter on
        // them with Contains.
        var codes = FinanceActivityCatalog.All()
            .Where(p => FinanceGroupCapability.IsDedicated(p.Code))
            .Select(p => p.Code)
            .ToList();
        var contracts = await db.FinContracts.AsNoTracking()
            .Where(c => c.CompanyId == companyId && codes.Contains(c.ActivityCode))
            .ToListAsync(ct);
        // Groups come only from contracts that were loaded, so an activity with no contracts has
        // no line. An activity whose contracts are all inactive shows 0 and 0. For example, with
        // three dedicated codes but contracts only under one, ActivityCount is 3 and Lines has 1
        // entry.
        var lines = contracts
            .GroupBy(c => c.ActivityCode)
            .Select(g => new GroupPortfolioLine(
                g.Key,
                Active: g.Count(c => c.Status == "Active"),
                Outstanding: g.Where(c => c.Status == "Active").Sum(c => c.OutstandingPrincipal)))
            .OrderBy(x => x.ActivityCode)
            .ToList();
        return new GroupPortfolioRollup(
            clock.UtcNow,
            ActivityCount: codes.Count,
            TotalActive: contracts.Count(c => c.Status == "Active"),
            TotalOutstanding: contracts.Where(c => c.Status == "Active").Sum(c => c.OutstandingPrincipal),
            Lines: lines);
    }

    /// <summary>
    /// Returns an anonymous object that summarises the GL reconciliation for every activity that
    /// supports origination. The activities are processed one after another on the shared context.
    /// </summary>
    public static async Task<object> FinTruthReconAllAsync(
        LanreRenDbContext db,
        Guid tenantId,
        Guid companyId,
        FinanceWave2Services wave2,
        FinanceSuiteOperations ops,
        IClock clock,
        CancellationToken ct)
    {
        var lendingCodes = FinanceActivityCatalog.All()
            .Where(p => FinanceActivityCatalog.SupportsOrigination(p.Code))
            .Select(p => p.Code)
            .ToList();
        var rows = new List<FinGlReconLine>();
        foreach (var code in lendingCodes)
        {
            // This runs before each reconciliation so that activity's default product is in place
            // when its contracts are compared to the GL.
            await ops.EnsureDefaultProductAsync(db, tenantId, companyId, code, ct);
            rows.Add(await wave2.ReconcileContractGlAsync(db, tenantId, companyId, code, clock, ct));
        }

        return new
        {
            AsOf = clock.UtcNow,
            LendingActivities = lendingCodes.Count,
            BalancedCount = rows.Count(r => r.IsBalanced),
            TotalAbsoluteVariance = rows.Sum(r => Math.Abs(r.Difference)),
            Results = rows.Select(r => new
            {
                r.ActivityCode,
                r.SubledgerOutstanding,
                r.GlReceivableBalance,
                r.Difference,
                r.IsBalanced
            })
        };
    }

    /// <summary>
    /// Totals cover active contracts only. ActivityCount counts every dedicated code, including
    /// codes with no contracts.
    /// </summary>
    public sealed record GroupPortfolioRollup(
        DateTimeOffset AsOf,
        int ActivityCount,
        int TotalActive,
        decimal TotalOutstanding,
        IReadOnlyList<GroupPortfolioLine> Lines);

    /// <summary>
    /// One line per activity code, giving the count of its active contracts and their summed
    /// outstanding principal.
    /// </summary>
    public sealed record GroupPortfolioLine(string ActivityCode, int Active, decimal Outstanding);
}
