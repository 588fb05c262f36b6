/*
 * Runs batch jobs over a company's active finance contracts for one activity code: ECL staging
 * with provision postings, a liquidity gap and transfer-price calculation, opening collections
 * cases, and a reconciliation of the sub-ledger against the GL receivable. Each job loads
 * contracts through the passed context, works per contract, adds rows to the context and calls
 * SaveChangesAsync once at its end. ComputeMaxDpd feeds both the ECL and dunning jobs.
 * ResolveStage and EclRate turn days past due into a stage and a percentage taken from the
 * contract's product. Only the ECL job posts journal entries, and only it queues contract events
 * through AddContractEvent.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using LanreRen.Accounting;
using LanreRen.BuildingBlocks;
using LanreRen.Core.Audit;
using LanreRen.Core.Finance;
using LanreRen.Infrastructure.Persistence;

namespace LanreRen.Infrastructure.Finance;

/// <summary>
/// Finance services: IFRS 9 staging &amp; ECL, ALM liquidity gap, collections dunning, and a GL reconciliation.
/// Product-neutral — thresholds and rates come from the contract's product. JournalPostingService is reused for provisions;
/// other figures are recorded in the run's lines rather than posted.
/// </summary>
public sealed class FinanceWave2Services
{
    /// <summary>
    /// Used only by RunEclAsync to build the provision entries.
    /// </summary>
    private readonly JournalPostingService _journal;

    public FinanceWave2Services(JournalPostingService journal) => _journal = journal;

    /// <summary>Max delinquency (days past due) across non-paid dues on the schedule.</summary>
    public static int ComputeMaxDpd(IEnumerable<FinInstallment> installments, DateOnly asOf)
    {
        // Starting at zero makes an empty schedule, or one with no overdue unpaid dues, return 0.
        int max = 0;
        foreach (var i in installments.Where(x => x.Status != "Paid"))
        {
            // A due falling on asOf or later is not late; a due 10 days before asOf gives dpd 10.
            if (i.DueDate >= asOf) continue;
            var dpd = asOf.DayNumber - i.DueDate.DayNumber;
            if (dpd > max) max = dpd;
        }
        return max;
    }

    /// <summary>
    /// The stage 3 test runs first, so it wins when both thresholds are met. With thresholds 30 and
    /// 90, maxDpd 45 gives 2. forceSicr can lift a contract to stage 2 but never to 3.
    /// </summary>
    public static int ResolveStage(FinProduct product, int maxDpd, bool forceSicr)
    {
        if (maxDpd >= product.Stage3MinDpdDays) return 3;
        if (maxDpd >= product.Stage2MinDpdDays || forceSicr) return 2;
        return 1;
    }

    /// <summary>
    /// Any stage other than 2 or 3 gets the stage 1 rate. Rates are percentages that callers divide
    /// by 100.
    /// </summary>
    public static decimal EclRate(FinProduct product, int stage) => stage switch
    {
        2 => product.EclRateStage2Percent,
        3 => product.EclRateStage3Percent,
        _ => product.EclRateStage1Percent
    };

    /// <summary>IFRS 9-style staging from DPD; provision posted to the ECL allowance via the common GL.</summary>
    public async Task<Result<FinEclRun>> RunEclAsync(LanreRenDbContext db, Guid tenantId, Guid companyId, string activityCode, Guid userId,
        IClock clock, CancellationToken ct = default)
    {
        // DPD counts whole days against the UTC calendar date of the clock.
        var asOf = DateOnly.FromDateTime(clock.UtcNow.Date);
        var run = new FinEclRun { Id = Guid.NewGuid(), TenantId = tenantId, CompanyId = companyId, ActivityCode = activityCode,
            RunDate = asOf, CompletedAt = clock.UtcNow };

        var contracts = await db.FinContracts.Where(c => c.CompanyId == companyId && c.ActivityCode == activityCode && c.Status == "Active").ToListAsync(ct);
        run.ContractsProcessed = contracts.Count;

        foreach (var contract in contracts)
        {
            // FirstAsync throws when the product row is missing, so the run ends before its
            // SaveChangesAsync.
            var product = await db.FinProducts.FirstAsync(p => p.Id == contract.ProductId, ct);
            var installments = await db.FinInstallments.Where(i => i.ContractId == contract.Id).ToListAsync(ct);
            var maxDpd = ComputeMaxDpd(installments, asOf);
            // This repeats the stage 2 DPD test, so it never changes the stage. It is only
            // recorded on the stage row.
            var sicr = maxDpd >= product.Stage2MinDpdDays; // model-free SICR simulation
            var stage = ResolveStage(product, maxDpd, sicr);
            // The latest stage row by AsOf is the baseline. Without one, the contract counts as
            // stage 1 with a zero allowance.
            var previous = await db.FinContractStages.Where(s => s.ContractId == contract.Id).OrderByDescending(s => s.AsOf).FirstOrDefaultAsync(ct);
            var prevStage = previous?.Stage ?? 1;
            var prevAllowance = previous?.EclAllowance ?? 0m;

            // With outstanding 10,000 and a stage 2 rate of 5, required is 500.00. With a previous
            // allowance of 200, delta is 300.
            var required = Math.Round(contract.OutstandingPrincipal * EclRate(product, stage) / 100m, 2);
            // Clamped at zero: when the required allowance falls, nothing is posted for the
            // reduction.
            var delta = Math.Max(0m, required - prevAllowance);

            Guid? jeId = null;
            // A stage row and an event are written only when the stage rises or more provision is
            // needed. A stage drop with no extra provision leaves the older row as the latest.
            if (stage > prevStage || delta > 0)
            {
                if (delta > 0)
                {
                    // The reference joins the timestamp to the second with the contract number.
                    // Provision expense is debited and the allowance credited by delta.
                    var posted = _journal.Post(tenantId, companyId, userId, $"JE-ECL-{clock.UtcNow:yyyyMMddHHmmss}-{contract.Number}",
                        new JournalDraft
                        {
                            Memo = $"IFRS9 ECL stage {stage} — {contract.Number}",
                            Lines = new[]
                            {
                                new JournalLineDraft { AccountCode = product.ProvisionExpenseAccountCode, Debit = delta, Credit = 0 },
                                new JournalLineDraft { AccountCode = product.AllowanceAccountCode, Debit = 0, Credit = delta }
                            }
                        }, clock);
                    // On an error the method returns before the run is added or anything is saved.
                    if (!posted.IsSuccess && posted.Error.HasValue) { run.Status = "Failed"; return Result.Fail<FinEclRun>(posted.Error.Value.Code, posted.Error.Value.Message); }
                    // The entry and each of its lines are added here, to be stored by the
                    // SaveChangesAsync at the end.
                    db.JournalEntries.Add(posted.Value);
                    foreach (var line in posted.Value.Lines) db.JournalLines.Add(line);
                    jeId = posted.Value.Id;
                }
                // EclAllowance stores the full required amount, and it becomes the next run's
                // baseline.
                db.FinContractStages.Add(new FinContractStage { Id = Guid.NewGuid(), ContractId = contract.Id, Stage = stage,
                    MaxDpdDays = maxDpd, SicrTriggered = sicr, EclAllowance = required, AsOf = clock.UtcNow });
                AddContractEvent(db, tenantId, contract.Id, "StageChanged", new { prevStage, stage, maxDpd, provision = delta }, clock);
            }

            // Every contract gets a run line. ProvisionAmount is zero and JournalEntryId null when
            // nothing was posted.
            db.FinEclRunLines.Add(new FinEclRunLine { Id = Guid.NewGuid(), RunId = run.Id, ContractId = contract.Id,
                PreviousStage = prevStage, NewStage = stage, ProvisionAmount = delta, JournalEntryId = jeId });
        }

        // The run is added after the loop. Its lines already point to run.Id, which was set when
        // the run was built.
        db.FinEclRuns.Add(run);
        await db.SaveChangesAsync(ct);
        return Result.Ok(run);
    }

    /// <summary>ALM: liquidity gap by maturity bucket + FTP charges for the block.</summary>
    public async Task<Result<FinAlmRun>> RunAlmDailyAsync(LanreRenDbContext db, Guid tenantId, Guid companyId, string activityCode,
        IClock clock, CancellationToken ct = default)
    {
        var asOf = DateOnly.FromDateTime(clock.UtcNow.Date);
        var run = new FinAlmRun { Id = Guid.NewGuid(), TenantId = tenantId, CompanyId = companyId, ActivityCode = activityCode,
            RunDate = asOf, CompletedAt = clock.UtcNow };

        var contracts = await db.FinContracts.Where(c => c.CompanyId == companyId && c.ActivityCode == activityCode && c.Status == "Active").ToListAsync(ct);

        // All four buckets start at zero, so each gets a gap line even when it is empty.
        var buckets = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase) { ["0-3M"] = 0m, ["3-12M"] = 0m, ["1-5Y"] = 0m, ["5Y+"] = 0m };
        bool complete = true;

        foreach (var c in contracts)
        {
            // Only the earliest unpaid due picks the bucket, and the whole outstanding principal
            // is placed there.
            var nextDue = await db.FinInstallments.Where(i => i.ContractId == c.Id && i.Status != "Paid")
                .OrderBy(i => i.DueDate).FirstOrDefaultAsync(ct);
            if (nextDue is null)
            {
                // A contract with no unpaid dues goes to 0-3M. Only one with no installments at
                // all marks the run incomplete.
                if (!await db.FinInstallments.AnyAsync(i => i.ContractId == c.Id, ct)) complete = false;
                buckets["0-3M"] += c.OutstandingPrincipal;
                continue;
            }

            // This is a calendar-month difference that ignores days: asOf in January and a due in
            // April of the same year give 3, so "3-12M". Overdue dues give negative values, which
            // are clamped to 0.
            var months = (nextDue.DueDate.Year - asOf.Year) * 12 + nextDue.DueDate.Month - asOf.Month;
            if (months < 0) months = 0;
            var bucket = months < 3 ? "0-3M" : months < 12 ? "3-12M" : months < 60 ? "1-5Y" : "5Y+";
            buckets[bucket] += c.OutstandingPrincipal;
        }

        run.PositionsComplete = complete;
        if (!complete) run.Status = "Incomplete";

        foreach (var (bucket, assets) in buckets)
        {
            // Liabilities are assumed to be 85% of assets: 1,000 of assets gives liabilities
            // 850.00 and a gap of 150.00.
            const decimal fundingAssumptionPct = 85m;
            var liabilities = Math.Round(assets * fundingAssumptionPct / 100m, 2);
            db.FinAlmGapLines.Add(new FinAlmGapLine { Id = Guid.NewGuid(), RunId = run.Id, Bucket = bucket,
                Assets = assets, Liabilities = liabilities, Gap = assets - liabilities });

            // Empty buckets get no transfer-price line. The charge is one month at 5.35% a year:
            // 12,000 gives 53.50.
            if (assets > 0)
                db.FinAlmFtpLines.Add(new FinAlmFtpLine { Id = Guid.NewGuid(), RunId = run.Id, Bucket = bucket,
                    BaseFtpRatePercent = 4.25m, SpreadPercent = 1.10m,
                    TransferPrice = Math.Round(assets * (4.25m + 1.10m) / 100m / 12m, 2) });
        }

        db.FinAlmRuns.Add(run);
        await db.SaveChangesAsync(ct);
        return Result.Ok(run);
    }

    /// <summary>DPD at the product's collections threshold → collections case with strategy; DPD at stage 3 → legal referral strategy.</summary>
    public async Task<Result<int>> RunCollectionsDunningAsync(LanreRenDbContext db, Guid tenantId, Guid companyId, string activityCode,
        IClock clock, CancellationToken ct = default)
    {
        var asOf = DateOnly.FromDateTime(clock.UtcNow.Date);
        var opened = 0;
        var contracts = await db.FinContracts.Where(c => c.CompanyId == companyId && c.ActivityCode == activityCode && c.Status == "Active").ToListAsync(ct);

        foreach (var contract in contracts)
        {
            var product = await db.FinProducts.FirstAsync(p => p.Id == contract.ProductId, ct);
            var installments = await db.FinInstallments.Where(i => i.ContractId == contract.Id).ToListAsync(ct);
            var maxDpd = ComputeMaxDpd(installments, asOf);
            // Contracts below the product's collections threshold are skipped.
            if (maxDpd < product.CollectionsDpdDays) continue;

            // A contract keeps at most one open case. An existing open case is neither duplicated
            // nor updated with the new DPD.
            var exists = await db.FinCollectionsCases.AnyAsync(x => x.ContractId == contract.Id && x.Status == "Open", ct);
            if (exists) continue;

            // The strategy is LegalReferral once DPD reaches the product's stage 3 threshold, and
            // Standard otherwise.
            db.FinCollectionsCases.Add(new FinCollectionsCase
            {
                Id = Guid.NewGuid(), TenantId = tenantId, CompanyId = companyId, ActivityCode = activityCode,
                ContractId = contract.Id, DpdDays = maxDpd, Strategy = maxDpd >= product.Stage3MinDpdDays ? "LegalReferral" : "Standard", Status = "Open",
                OpenedAt = clock.UtcNow
            });
            opened++;
        }

        await db.SaveChangesAsync(ct);
        // Returns the number of cases opened in this run, which may be 0.
        return Result.Ok(opened);
    }

    /// <summary>Reconciles sub-ledger contract positions against the common GL receivable (compares raw position vs GL balance).</summary>
    public async Task<FinGlReconLine> ReconcileContractGlAsync(LanreRenDbContext db, Guid tenantId, Guid companyId, string activityCode,
        IClock clock, CancellationToken ct = default)
    {
        // The receivable account comes only from the product coded "STD". FirstAsync throws if
        // that product is missing.
        var product = await db.FinProducts.FirstAsync(p => p.CompanyId == companyId && p.ActivityCode == activityCode
            && p.Code == "STD", ct);
        // The amounts are summed in memory after loading, so no active contracts give 0.
        var positionTotal = (await db.FinContracts.AsNoTracking().Where(c => c.CompanyId == companyId && c.ActivityCode == activityCode
            && c.Status == "Active").Select(c => c.OutstandingPrincipal).ToListAsync(ct)).Sum();

        // GL lines are filtered by company and account code only, with no activity, tenant or date
        // filter.
        var bookedAlloc = await (from l in db.JournalLines.AsNoTracking()
                                 join j in db.JournalEntries.AsNoTracking() on l.JournalEntryId equals j.Id
                                 where j.CompanyId == companyId && l.AccountCode == product.ReceivableAccountCode
                                 select new { l.Debit, l.Credit })
            .ToListAsync(ct);
        // Debit minus credit, so a receivable carrying a debit balance comes out positive.
        var bookedValue = bookedAlloc.Sum(x => x.Debit - x.Credit);

        var difference = positionTotal - bookedValue;
        // The tolerance is inclusive: a difference of -0.02 counts as balanced, 0.03 does not.
        var isBalanced = Math.Abs(difference) <= 0.02m;

        var recon = new FinGlReconLine { Id = Guid.NewGuid(), TenantId = tenantId, CompanyId = companyId, ActivityCode = activityCode,
            ReconDate = DateOnly.FromDateTime(clock.UtcNow.Date), SubledgerOutstanding = positionTotal,
            GlReceivableBalance = bookedValue, Difference = difference, IsBalanced = isBalanced };
        // Each call adds and saves a new reconciliation row.
        db.FinGlReconLines.Add(recon);
        await db.SaveChangesAsync(ct);
        return recon;
    }

    /// <summary>
    /// The same JSON goes to the contract event table and to the outbox, whose type is prefixed
    /// "finance.". The method only adds rows, so the caller must save them.
    /// </summary>
    public static void AddContractEvent(LanreRenDbContext db, Guid tenantId, Guid contractId, string eventType, object payload, IClock clock)
    {
        var json = JsonSerializer.Serialize(payload);
        db.FinContractEvents.Add(new FinContractEvent { Id = Guid.NewGuid(), ContractId = contractId, EventType = eventType,
            PayloadJson = json, OccurredAt = clock.UtcNow });
        // Only the outbox row carries the tenant id.
        db.OutboxMessages.Add(new OutboxMessage { Id = Guid.NewGuid(), TenantId = tenantId, Type = "finance." + eventType,
            PayloadJson = json, OccurredAt = clock.UtcNow });
    }
}
