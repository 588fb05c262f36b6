/*
 * Runs a daily close for one tenant and company. For each finance activity code that the catalog
 * marks as supporting origination, it ensures a default product, reconciles the contract GL and
 * runs collections dunning, in that order. After the loop it runs ECL and ALM once each. The
 * counts of balanced reconciliations and of dunning results are returned in a DailyCloseResult,
 * stamped with the clock's current time.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Finance;
using LanreRen.Infrastructure.Persistence;

namespace LanreRen.Infrastructure.Finance;

/// <summary>Scheduler-oriented batch entry points.</summary>
public sealed class FinanceBatchOperations
{
    public async Task<Result<DailyCloseResult>> RunGroupDailyCloseAsync(
        LanreRenDbContext db,
        Guid tenantId,
        Guid companyId,
        Guid userId,
        FinanceSuiteOperations ops,
        FinanceWave2Services wave2,
        IClock clock,
        CancellationToken ct = default)
    {
        // The code list is built once, and its length becomes ActivitiesProcessed even when a
        // reconciliation is unbalanced or dunning fails.
        var codes = FinanceActivityCatalog.All()
            .Where(p => FinanceActivityCatalog.SupportsOrigination(p.Code))
            .Select(p => p.Code)
            .ToList();

        var reconBalanced = 0;
        var dunningOpened = 0;
        foreach (var code in codes)
        {
            // Each code is handled one after another on the same context: the default product
            // first, then reconciliation, then dunning.
            await ops.EnsureDefaultProductAsync(db, tenantId, companyId, code, ct);
            var recon = await wave2.ReconcileContractGlAsync(db, tenantId, companyId, code, clock, ct);
            if (recon.IsBalanced) reconBalanced++;
            var dunning = await wave2.RunCollectionsDunningAsync(db, tenantId, companyId, code, clock, ct);
            // A failed dunning result adds nothing and does not stop the loop; for example,
            // results of 3, a failure and 2 give DunningOpened = 5.
            if (dunning.IsSuccess)
                dunningOpened += dunning.Value;
        }

        // These two steps run once, after every code is done, with fixed keys, and their return
        // values are not used.
        await wave2.RunEclAsync(db, tenantId, companyId, "credit_risk", userId, clock, ct);
        await wave2.RunAlmDailyAsync(db, tenantId, companyId, "treasury_alm", clock, ct);

        return Result.Ok(new DailyCloseResult(
            ActivitiesProcessed: codes.Count,
            ReconBalanced: reconBalanced,
            DunningOpened: dunningOpened,
            CompletedAt: clock.UtcNow));
    }

    public sealed record DailyCloseResult(
        int ActivitiesProcessed,
        int ReconBalanced,
        int DunningOpened,
        DateTimeOffset CompletedAt);
}
