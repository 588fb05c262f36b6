/*
 * Imports one legacy contract by replaying the normal origination path. It finds or creates the
 * party, creates an application and approves it for the full principal, creates the contract, and
 * optionally disburses it. It then lowers the outstanding balance and the paid installments to
 * match the legacy figures. Validation and a duplicate check keyed on company, activity code and
 * legacy key run before any write. All later writes share one database transaction. The result is
 * a FinMigrationRecord that keeps the legacy and imported balances and their difference, plus a
 * LegacyImported contract event.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Crm;
using LanreRen.Core.Finance;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Finance;

/// <summary>
/// Request body for one legacy contract. When the caller omits them, TermMonths defaults to 12 and
/// MarkDisbursed defaults to true.
/// </summary>
public sealed class FrappeLegacyContractImport
{
    public string LegacyKey { get; set; } = string.Empty;
    public string PartyCode { get; set; } = string.Empty;
    public string? PartyName { get; set; }
    public decimal Principal { get; set; }
    public int TermMonths { get; set; } = 12;
    public decimal LegacyOutstanding { get; set; }
    public string? LegacyContractNumber { get; set; }
    public DateOnly? StartDate { get; set; }
    public Guid? LendingGroupId { get; set; }
    public bool MarkDisbursed { get; set; } = true;
}

public sealed class FinanceMigrationService
{
    public async Task<Result<FinMigrationRecord>> ImportFrappeLegacyContractAsync(
        LanreRenDbContext db,
        FinanceSuiteOperations ops,
        Guid tenantId,
        Guid companyId,
        Guid userId,
        string activityCode,
        FrappeLegacyContractImport body,
        IClock clock,
        CancellationToken ct = default)
    {
        if (!FinanceSuiteOperations.IsFinanceActivity(activityCode))
        {
            return Result.Fail<FinMigrationRecord>("VALIDATION", "Not a finance activity.");
        }

        if (!FinanceActivityCatalog.SupportsOrigination(activityCode))
        {
            return Result.Fail<FinMigrationRecord>("VALIDATION", "Activity does not support contract origination.");
        }

        var legacyKey = body.LegacyKey?.Trim();
        var partyCode = body.PartyCode?.Trim();
        if (string.IsNullOrWhiteSpace(legacyKey))
        {
            return Result.Fail<FinMigrationRecord>("VALIDATION", "LegacyKey required.");
        }

        if (string.IsNullOrWhiteSpace(partyCode))
        {
            return Result.Fail<FinMigrationRecord>("VALIDATION", "PartyCode required.");
        }

        if (body.Principal <= 0)
        {
            return Result.Fail<FinMigrationRecord>("VALIDATION", "Principal must be greater than zero.");
        }

        if (body.TermMonths <= 0)
        {
            return Result.Fail<FinMigrationRecord>("VALIDATION", "TermMonths must be greater than zero.");
        }

        // LegacyOutstanding may equal Principal (nothing repaid) or zero (fully repaid); any value
        // outside that range is rejected.
        if (body.LegacyOutstanding < 0 || body.LegacyOutstanding > body.Principal)
        {
            return Result.Fail<FinMigrationRecord>("VALIDATION", "LegacyOutstanding must be between zero and Principal.");
        }

        // A legacy key must be unique per company and activity code, so the same key under another
        // activity is accepted.
        var existing = await db.FinMigrationRecords.AnyAsync(
            m => m.CompanyId == companyId && m.ActivityCode == activityCode && m.LegacyKey == legacyKey,
            ct);
        if (existing)
        {
            return Result.Fail<FinMigrationRecord>("VALIDATION", "Legacy contract already imported.");
        }

        // If the caller already has a transaction open, this method joins it and leaves commit and
        // dispose to the caller. Otherwise it starts its own transaction, then commits and
        // disposes it.
        var transaction = db.Database.CurrentTransaction;
        var ownsTransaction = transaction is null;
        transaction ??= await db.Database.BeginTransactionAsync(ct);
        try
        {
            var party = await db.Parties.FirstOrDefaultAsync(p => p.CompanyId == companyId && p.Code == partyCode, ct);
            if (party is null)
            {
                party = new Party
                {
                    Id = Guid.NewGuid(),
                    TenantId = tenantId,
                    CompanyId = companyId,
                    Code = partyCode,
                    Name = string.IsNullOrWhiteSpace(body.PartyName) ? partyCode : body.PartyName.Trim(),
                    IsCustomer = true,
                    Status = "Active",
                };
                db.Parties.Add(party);
                // The party is saved at once so its row exists before the application references
                // its Id. Inside the transaction, this save is not yet committed.
                await db.SaveChangesAsync(ct);
            }

            var appResult = await ops.CreateApplicationAsync(
                db, tenantId, companyId, activityCode, party.Id, body.Principal, body.TermMonths, body.LendingGroupId, ct);
            // Each early return skips the commit. When this method owns the transaction, disposing
            // it in finally therefore rolls back everything written so far, including a newly
            // created party.
            if (!appResult.IsSuccess)
            {
                var error = appResult.Error ?? new Error("VALIDATION", "Application creation failed.");
                return Result.Fail<FinMigrationRecord>(error.Code, error.Message);
            }

            var app = appResult.Value!;
            // The application is approved for the full principal, with the importing user recorded
            // as the decider.
            var decisionResult = await ops.DecideApplicationAsync(
                db, app.Id, "Approved", body.Principal, userId, null, false, null, ct);
            if (!decisionResult.IsSuccess)
            {
                var error = decisionResult.Error ?? new Error("VALIDATION", "Application approval failed.");
                return Result.Fail<FinMigrationRecord>(error.Code, error.Message);
            }

            var contractResult = await ops.CreateContractAsync(db, app.Id, body.StartDate, ct);
            if (!contractResult.IsSuccess)
            {
                var error = contractResult.Error ?? new Error("VALIDATION", "Contract creation failed.");
                return Result.Fail<FinMigrationRecord>(error.Code, error.Message);
            }

            var contract = contractResult.Value!;
            if (body.MarkDisbursed)
            {
                var disbResult = await ops.DisburseAsync(db, tenantId, companyId, userId, contract.Id, clock, ct);
                if (!disbResult.IsSuccess)
                {
                    var error = disbResult.Error ?? new Error("VALIDATION", "Disburse failed.");
                    return Result.Fail<FinMigrationRecord>(error.Code, error.Message);
                }
            }

            // The contract is reloaded as a tracked entity so that it reflects the calls above and
            // the edits below are saved.
            contract = await db.FinContracts.FirstAsync(c => c.Id == contract.Id, ct);

            // Only a lower legacy balance is applied. When the legacy amount is equal to or above
            // the contract's outstanding principal, the contract keeps its own value.
            if (body.LegacyOutstanding < contract.OutstandingPrincipal)
            {
                contract.OutstandingPrincipal = body.LegacyOutstanding;
                var schedule = await db.FinInstallments.Where(i => i.ContractId == contract.Id)
                    .OrderBy(i => i.Sequence).ToListAsync(ct);
                // Marks whole installments as fully paid, in sequence order, until the next one
                // would overshoot the principal already repaid; one cent of tolerance is allowed.
                // Example: principal 1200 and legacy outstanding 700 give a target of 500. With
                // 100 due per installment, five installments are marked Paid and the sixth stops
                // the loop. A partially repaid installment is left untouched.
                var targetPaidPrincipal = contract.Principal - body.LegacyOutstanding;
                decimal paidPrincipal = 0m;
                foreach (var installment in schedule)
                {
                    var due = installment.PrincipalDue;
                    if (paidPrincipal + due > targetPaidPrincipal + 0.01m)
                    {
                        break;
                    }

                    installment.PrincipalPaid = due;
                    installment.InterestPaid = installment.InterestDue;
                    installment.FeePaid = installment.FeeDue;
                    installment.Status = "Paid";
                    paidPrincipal += due;
                }
            }

            if (!string.IsNullOrWhiteSpace(body.LegacyContractNumber))
            {
                contract.Number = body.LegacyContractNumber.Trim();
            }

            // Difference is zero when the legacy balance was applied above. Otherwise it is the
            // positive amount by which the legacy balance exceeds the contract's outstanding
            // principal.
            var record = new FinMigrationRecord
            {
                Id = Guid.NewGuid(),
                TenantId = tenantId,
                CompanyId = companyId,
                ActivityCode = activityCode,
                LegacyKey = legacyKey,
                ContractId = contract.Id,
                LegacyOutstanding = body.LegacyOutstanding,
                ImportedOutstanding = contract.OutstandingPrincipal,
                Difference = body.LegacyOutstanding - contract.OutstandingPrincipal,
                ImportedAt = clock.UtcNow,
            };
            db.FinMigrationRecords.Add(record);
            FinanceWave2Services.AddContractEvent(
                db,
                tenantId,
                contract.Id,
                "LegacyImported",
                new { legacyKey, difference = record.Difference },
                clock);
            // One save persists the migration record, the contract and installment edits, and
            // whatever AddContractEvent staged. The commit follows only when this method opened
            // the transaction.
            await db.SaveChangesAsync(ct);
            if (ownsTransaction)
            {
                await transaction.CommitAsync(ct);
            }

            return Result.Ok(record);
        }
        finally
        {
            if (ownsTransaction)
            {
                await transaction!.DisposeAsync();
            }
        }
    }
}
