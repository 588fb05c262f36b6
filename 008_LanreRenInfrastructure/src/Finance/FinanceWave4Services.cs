/*
 * Finance operations that check their input against the database and then persist new or changed
 * rows, returning a Result that carries either the entity or an error code such as VALIDATION or
 * NOT_FOUND. Lending groups and their members are checked for duplicates before insert. A lease
 * schedule is derived from a contract's first cash installment, and an ALM rate-shock run is
 * computed from the gap lines of the latest ALM run. Collateral reviews update the appraisal and,
 * when a contract can be reached through the application, record a contract event. The schedule
 * build and the collateral review save their main rows first and append the contract event in a
 * second save.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Finance;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Finance;

public sealed class FinanceWave4Services
{
    public async Task<Result<FinLendingGroup>> CreateLendingGroupAsync(LanreRenDbContext db, Guid tenantId, Guid companyId, string activityCode, string code, string name, IClock clock, CancellationToken ct = default)
    {
        // The activity check runs before any database access, so a non-microfinance activity fails
        // without a query.
        if (!FinanceGroupCapability.RequiresLendingGroup(activityCode)) return Result.Fail<FinLendingGroup>("VALIDATION", "Lending groups are for microfinance activity.");
        code = code.Trim();
        if (string.IsNullOrWhiteSpace(code)) return Result.Fail<FinLendingGroup>("VALIDATION", "Group code required.");
        // Uniqueness is scoped to company and activity, using the trimmed code; the same code may
        // exist under another activity.
        if (await db.FinLendingGroups.AnyAsync(g => g.CompanyId == companyId && g.ActivityCode == activityCode && g.Code == code, ct))
            return Result.Fail<FinLendingGroup>("VALIDATION", "Group code already exists.");
        var group = new FinLendingGroup
        {
            Id = Guid.NewGuid(),
            TenantId = tenantId,
            CompanyId = companyId,
            ActivityCode = activityCode,
            Code = code,
            Name = string.IsNullOrWhiteSpace(name) ? code : name.Trim(),
            CreatedAt = clock.UtcNow
        };
        db.FinLendingGroups.Add(group);
        await db.SaveChangesAsync(ct);
        return Result.Ok(group);
    }

    public async Task<Result<FinLendingGroupMember>> AddGroupMemberAsync(LanreRenDbContext db, Guid groupId, Guid partyId, string role, IClock clock, CancellationToken ct = default)
    {
        if (await db.FinLendingGroups.FirstOrDefaultAsync(g => g.Id == groupId, ct) is null) return Result.Fail<FinLendingGroupMember>("NOT_FOUND", "Group not found.");
        // A party may join a given group only once; the role defaults to "Member" when blank.
        if (await db.FinLendingGroupMembers.AnyAsync(m => m.GroupId == groupId && m.PartyId == partyId, ct))
            return Result.Fail<FinLendingGroupMember>("VALIDATION", "Member already in group.");
        var member = new FinLendingGroupMember
        {
            Id = Guid.NewGuid(),
            GroupId = groupId,
            PartyId = partyId,
            Role = string.IsNullOrWhiteSpace(role) ? "Member" : role.Trim(),
            JoinedAt = clock.UtcNow
        };
        db.FinLendingGroupMembers.Add(member);
        await db.SaveChangesAsync(ct);
        return Result.Ok(member);
    }

    public async Task<Result<int>> BuildIfrs16ScheduleAsync(LanreRenDbContext db, Guid contractId, IClock clock, CancellationToken ct = default)
    {
        var contract = await db.FinContracts.FirstOrDefaultAsync(c => c.Id == contractId, ct);
        if (contract is null) return Result.Fail<int>("NOT_FOUND", "Contract not found.");
        if (!FinanceGroupCapability.UsesIfrs16Lease(contract.ActivityCode))
            return Result.Fail<int>("VALIDATION", "Not a leasing finance contract.");

        // The build is idempotent: if any lease lines already exist their count is returned and
        // nothing is rebuilt.
        var existingLease = await db.FinLeaseScheduleLines.CountAsync(l => l.ContractId == contractId, ct);
        if (existingLease > 0) return Result.Ok(existingLease);

        var installments = await db.FinInstallments.Where(i => i.ContractId == contractId).OrderBy(i => i.Sequence).ToListAsync(ct);
        if (installments.Count == 0) return Result.Fail<int>("VALIDATION", "Contract has no cash schedule.");

        // The lease payment per period is taken from the first installment only (principal plus
        // interest plus fee), so the schedule assumes the installments are level.
        var periodPayment = installments[0].PrincipalDue + installments[0].InterestDue + installments[0].FeeDue;
        var lines = FinanceIfrs16Engine.BuildLesseeSchedule(
            periodPayment,
            contract.AnnualRatePercent,
            contract.TermMonths,
            contract.StartDate);

        foreach (var line in lines)
        {
            db.FinLeaseScheduleLines.Add(new FinLeaseScheduleLine
            {
                Id = Guid.NewGuid(),
                ContractId = contractId,
                Sequence = line.Sequence,
                PeriodEnd = line.PeriodEnd,
                LeasePayment = line.LeasePayment,
                Interest = line.Interest,
                Principal = line.Principal,
                LiabilityBalance = line.LiabilityBalance,
                RouDepreciation = line.RouDepreciation,
                RouNetBookValue = line.RouNetBookValue
            });
        }

        // Lines are saved before the event is added, so the schedule persists even if the event
        // save later fails.
        await db.SaveChangesAsync(ct);
        FinanceWave2Services.AddContractEvent(db, contract.TenantId, contractId, "Ifrs16ScheduleBuilt", new { contract.Number, Periods = lines.Count }, clock);
        await db.SaveChangesAsync(ct);
        return Result.Ok(lines.Count);
    }

    public async Task<Result<FinAlmShockRun>> RunAlmRateShockAsync(LanreRenDbContext db, Guid tenantId, Guid companyId, string activityCode, decimal shockBps, IClock clock, CancellationToken ct = default)
    {
        // Only the most recently completed ALM run for the company and activity is used as the
        // source.
        var latest = await db.FinAlmRuns.AsNoTracking()
            .Where(r => r.CompanyId == companyId && r.ActivityCode == activityCode)
            .OrderByDescending(r => r.CompletedAt)
            .FirstOrDefaultAsync(ct);
        if (latest is null) return Result.Fail<FinAlmShockRun>("VALIDATION", "Run ALM daily before shock scenario.");

        var gaps = await db.FinAlmGapLines.AsNoTracking().Where(g => g.RunId == latest.Id).ToListAsync(ct);
        // Basis points are converted to a factor: 200 bps gives 1.02. Each gap line is then
        // reduced by its liabilities times 0.02, so a line with gap 500 and liabilities 10,000
        // contributes 300.
        var shockFactor = 1m + shockBps / 10000m;
        // With no gap lines the sum is zero, and a zero shock leaves the total equal to the summed
        // gaps.
        var stressedGap = gaps.Sum(g => g.Gap - g.Liabilities * (shockFactor - 1m));

        var run = new FinAlmShockRun
        {
            Id = Guid.NewGuid(),
            TenantId = tenantId,
            CompanyId = companyId,
            ActivityCode = activityCode,
            SourceAlmRunId = latest.Id,
            RateShockBps = shockBps,
            StressedGapTotal = Math.Round(stressedGap, 2),
            CompletedAt = clock.UtcNow
        };
        db.FinAlmShockRuns.Add(run);
        await db.SaveChangesAsync(ct);
        return Result.Ok(run);
    }

    /// <summary>
    /// Unlike the other methods this one does not return a Result: FirstAsync throws when the
    /// contract does not exist.
    /// </summary>
    public async Task<FinanceContractAccountProjection.State> GetContractAccountAsync(LanreRenDbContext db, Guid contractId, CancellationToken ct = default)
    {
        var contract = await db.FinContracts.AsNoTracking().FirstAsync(c => c.Id == contractId, ct);
        // Events are replayed in the order they occurred, so the projection sees them
        // chronologically.
        var events = await db.FinContractEvents.AsNoTracking().Where(e => e.ContractId == contractId).OrderBy(e => e.OccurredAt).ToListAsync(ct);
        return FinanceContractAccountProjection.Build(contract, events);
    }

    public async Task<Result<FinCollateral>> ReviewCollateralAsync(LanreRenDbContext db, Guid tenantId, Guid collateralId, decimal newAppraisedValue, string note, IClock clock, CancellationToken ct = default)
    {
        var row = await db.FinCollaterals.FirstOrDefaultAsync(c => c.Id == collateralId, ct);
        if (row is null) return Result.Fail<FinCollateral>("NOT_FOUND", "Collateral not found.");
        // Existence is checked before the value, so a missing collateral reports NOT_FOUND even
        // when the value is also invalid.
        if (newAppraisedValue <= 0) return Result.Fail<FinCollateral>("VALIDATION", "Appraised value must be positive.");

        row.AppraisedValue = newAppraisedValue;
        // A non-blank note is appended to the existing description after " | review: " rather than
        // replacing it.
        row.Description = string.IsNullOrWhiteSpace(note) ? row.Description : row.Description + " | review: " + note.Trim();
        await db.SaveChangesAsync(ct);

        var app = await db.FinApplications.AsNoTracking().FirstOrDefaultAsync(a => a.Id == row.ApplicationId, ct);
        if (app is not null)
        {
            // The contract is found through the collateral's application; when either the
            // application or the contract is missing, the appraisal is still saved but no event is
            // written.
            var contract = await db.FinContracts.AsNoTracking().FirstOrDefaultAsync(c => c.ApplicationId == app.Id, ct);
            if (contract is not null)
            {
                // The event is recorded under the tenant id passed by the caller, not one read
                // from the collateral row.
                FinanceWave2Services.AddContractEvent(db, tenantId, contract.Id, "CollateralReviewed", new { collateralId, NewAppraisedValue = newAppraisedValue }, clock);
                await db.SaveChangesAsync(ct);
            }
        }

        return Result.Ok(row);
    }
}
