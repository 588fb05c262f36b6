/*
 * Exercises finance jobs against one Demo-seeded SQLite database shared by the class:
 * idempotency-key registration, the group daily close, the ECL provisioning job, and legacy
 * contract import. Each test writes under a fresh company Guid, so rows from other tests in the
 * fixture never match its filters. Every step opens a new context through _db.Open(), so the
 * asserts read what was saved rather than tracked entities. A fixed clock makes the days-past-due
 * figures repeatable.
 */
using LanreRen.Accounting;
using LanreRen.BuildingBlocks;
using LanreRen.Core.Finance;
using LanreRen.Infrastructure.Finance;
using LanreRen.Infrastructure.Persistence;
using LanreRen.Infrastructure.Seed;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Tests.Infrastructure;

/// <summary>Each test works in a company of its own inside one Demo-seeded database.</summary>
public class FinanceJobTests : IClassFixture<DemoSeededDatabase>
{
    private static readonly Guid Tenant = DatabaseSeeder.DemoTenantId;
    private static readonly Guid User = DatabaseSeeder.DemoUserId;
    /// <summary>
    /// The overdue installment added below falls due 45 days before this instant, which gives the
    /// 45 DPD and stage 2 expected in the tests.
    /// </summary>
    private static readonly IClock Clock = new FixedClock(new DateTimeOffset(2025, 6, 30, 12, 0, 0, TimeSpan.Zero));
    private readonly DemoSeededDatabase _db;
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own company id.
    /// </summary>
    private readonly Guid _company = Guid.NewGuid();
    /// <summary>
    /// The two services get separate JournalPostingService instances.
    /// </summary>
    private readonly FinanceSuiteOperations _ops = new(new JournalPostingService());
    private readonly FinanceWave2Services _wave2 = new(new JournalPostingService());

    public FinanceJobTests(DemoSeededDatabase db) => _db = db;

    [Fact]
    public async Task A_repeated_idempotency_key_is_refused_for_its_company_only()
    {
        var service = new FinanceIdempotencyService();
        var otherCompany = Guid.NewGuid();

        await using (var db = _db.Open())
            Assert.True(await service.TryRegisterAsync(db, _company, " PAY-1 ", "/fin/repay", Clock));
        await using (var db = _db.Open())
        {
            // The same key is refused even on another route, and the first call padded it with
            // spaces, so registration must trim the key and key uniqueness ignores the route.
            Assert.False(await service.TryRegisterAsync(db, _company, "PAY-1", "/fin/disburse", Clock));
            // Uniqueness is per company, so the same key is accepted for a different company.
            Assert.True(await service.TryRegisterAsync(db, otherCompany, "PAY-1", "/fin/repay", Clock));
        }

        await using var check = _db.Open();
        // The stored row keeps the trimmed key and the route of the first call.
        var stored = await check.FinApiIdempotencyRecords.SingleAsync(x => x.CompanyId == _company);
        Assert.Equal(("PAY-1", "/fin/repay"), (stored.Key, stored.Route));
    }

    [Fact]
    public async Task Requests_without_an_idempotency_key_always_proceed_and_store_nothing()
    {
        var service = new FinanceIdempotencyService();
        await using var db = _db.Open();

        // Both null and blank keys return true and write no record.
        Assert.True(await service.TryRegisterAsync(db, _company, null, "/fin/repay", Clock));
        Assert.True(await service.TryRegisterAsync(db, _company, "  ", "/fin/repay", Clock));
        Assert.False(await db.FinApiIdempotencyRecords.AnyAsync(x => x.CompanyId == _company));
    }

    [Fact]
    public async Task The_daily_close_goes_on_past_an_unbalanced_activity_and_counts_it_out()
    {
        // The bad row: an active, overdue contract whose receivable was never booked in the GL.
        await using (var db = _db.Open())
            await AddOverdueContractAsync(db);

        Result<FinanceBatchOperations.DailyCloseResult> result;
        await using (var db = _db.Open())
            result = await new FinanceBatchOperations().RunGroupDailyCloseAsync(db, Tenant, _company, User, _ops, _wave2, Clock);

        Assert.True(result.IsSuccess);
        // Eleven activities run. Ten reconcile, and only the added contract's activity fails. That
        // one overdue contract opens the one dunning case.
        Assert.Equal((11, 10, 1), (result.Value.ActivitiesProcessed, result.Value.ReconBalanced, result.Value.DunningOpened));
        await using var check = _db.Open();
        var unbalanced = await check.FinGlReconLines.SingleAsync(r => r.CompanyId == _company && !r.IsBalanced);
        // The difference equals the contract's whole 10,000 outstanding, because nothing for it is
        // in the GL.
        Assert.Equal(("consumer_finance", 10_000m), (unbalanced.ActivityCode, unbalanced.Difference));
        var opened = await check.FinCollectionsCases.SingleAsync(c => c.CompanyId == _company);
        // The case takes the 45 days past due computed from the fixed clock.
        Assert.Equal((45, "Standard", "Open"), (opened.DpdDays, opened.Strategy, opened.Status));
    }

    [Fact]
    public async Task A_rerun_of_the_ecl_job_provisions_nothing_twice()
    {
        await using (var db = _db.Open())
            await AddOverdueContractAsync(db);

        // The job runs twice on fresh contexts to prove a rerun adds no second provision.
        for (var run = 0; run < 2; run++)
        {
            await using var db = _db.Open();
            Assert.True((await _wave2.RunEclAsync(db, Tenant, _company, "consumer_finance", User, Clock)).IsSuccess);
        }

        await using var check = _db.Open();
        // 45 days past due is stage 2: 10% of 10,000 outstanding, posted once.
        var journal = await check.JournalEntries.Include(j => j.Lines).SingleAsync(j => j.CompanyId == _company);
        // Ordering by debit puts the debit line first: 1,000 to 5200, matched by a 1,000 credit to
        // 1220.
        Assert.Equal(
            new[] { ("5200", 1000m, 0m), ("1220", 0m, 1000m) },
            journal.Lines.Select(l => (l.AccountCode, l.Debit, l.Credit)).OrderByDescending(l => l.Item2).ToArray());
        var stage = await check.FinContractStages.SingleAsync(s => check.FinContracts.Any(c => c.Id == s.ContractId && c.CompanyId == _company));
        Assert.Equal((2, 1000m), (stage.Stage, stage.EclAllowance));
        var provisions = await check.FinEclRuns.Where(r => r.CompanyId == _company)
            .Join(check.FinEclRunLines, r => r.Id, l => l.RunId, (r, l) => l.ProvisionAmount).ToListAsync();
        // One run line provisions 1,000 and the other 0: the rerun finds the allowance already
        // held and posts nothing more.
        Assert.Equal(new[] { 0m, 1000m }, provisions.Order().ToArray());
    }

    [Fact]
    public async Task A_legacy_contract_imported_again_under_the_same_key_is_refused()
    {
        var row = new FrappeLegacyContractImport { LegacyKey = "LEG-7", PartyCode = "C-7", Principal = 12_000m, LegacyOutstanding = 7_000m };
        var service = new FinanceMigrationService();

        Result<FinMigrationRecord> first, second;
        await using (var db = _db.Open())
            first = await service.ImportFrappeLegacyContractAsync(db, _ops, Tenant, _company, User, "consumer_finance", row, Clock);
        await using (var db = _db.Open())
            second = await service.ImportFrappeLegacyContractAsync(db, _ops, Tenant, _company, User, "consumer_finance", row, Clock);

        Assert.True(first.IsSuccess);
        // An imported outstanding of 7,000 that matches the legacy figure leaves a difference of
        // 0. The 12,000 principal does not enter it.
        Assert.Equal((7_000m, 0m), (first.Value.ImportedOutstanding, first.Value.Difference));
        // The second import with the same LegacyKey fails with this message, and the count below
        // shows no second contract.
        Assert.Equal("Legacy contract already imported.", second.Error?.Message);
        await using var check = _db.Open();
        Assert.Equal(1, await check.FinContracts.CountAsync(c => c.CompanyId == _company));
    }

    [Fact]
    public async Task A_legacy_row_that_fails_midway_leaves_nothing_behind()
    {
        // Above consumer finance's 150,000 limit: refused after the party was created.
        var row = new FrappeLegacyContractImport { LegacyKey = "LEG-8", PartyCode = "C-8", Principal = 200_000m, LegacyOutstanding = 0m };

        Result<FinMigrationRecord> result;
        await using (var db = _db.Open())
            result = await new FinanceMigrationService().ImportFrappeLegacyContractAsync(db, _ops, Tenant, _company, User, "consumer_finance", row, Clock);

        // The expected Error is compared whole, so both the code and the message must match.
        Assert.Equal(new Error("VALIDATION", "Requested principal out of product limits."), result.Error);
        await using var check = _db.Open();
        // No party and no migration record remain, so the party created earlier in the import is
        // undone along with the rest.
        Assert.False(await check.Parties.AnyAsync(p => p.CompanyId == _company));
        Assert.False(await check.FinMigrationRecords.AnyAsync(m => m.CompanyId == _company));
    }

    [Fact]
    public async Task Contract_numbers_run_across_the_companys_activities_and_an_application_is_contracted_once()
    {
        var service = new FinanceMigrationService();
        // Two imports for one company under different activities.
        foreach (var (key, activity) in new[] { ("LEG-9", "consumer_finance"), ("LEG-10", "sme_retail_finance") })
        {
            var row = new FrappeLegacyContractImport { LegacyKey = key, PartyCode = key, Principal = 5_000m, LegacyOutstanding = 5_000m };
            await using var db = _db.Open();
            Assert.True((await service.ImportFrappeLegacyContractAsync(db, _ops, Tenant, _company, User, activity, row, Clock)).IsSuccess);
        }

        await using var check = _db.Open();
        var contracts = await check.FinContracts.Where(c => c.CompanyId == _company).ToListAsync();
        // Two distinct numbers show that numbering is shared by the company, not restarted per
        // activity.
        Assert.Equal(2, contracts.Select(c => c.Number).Distinct().Count());
        // Contracting an already contracted application again must fail with this message.
        Assert.Equal("Application already contracted.", (await _ops.CreateContractAsync(check, contracts[0].ApplicationId, null)).Error?.Message);
    }

    /// <summary>
    /// Adds an active 10,000 consumer_finance contract whose single 1,000 installment is overdue.
    /// No journal is posted, which makes its activity unbalanced in reconciliation. The fixed
    /// number FIN-0001 is safe because each test uses its own company.
    /// </summary>
    private async Task AddOverdueContractAsync(LanreRenDbContext db)
    {
        // The contract needs a real product id, so the default product for the activity is ensured
        // first.
        var product = await _ops.EnsureDefaultProductAsync(db, Tenant, _company, "consumer_finance");
        var contract = new FinContract
        {
            Id = Guid.NewGuid(), TenantId = Tenant, CompanyId = _company, ProductId = product.Id, ActivityCode = "consumer_finance",
            Number = "FIN-0001", Principal = 10_000m, OutstandingPrincipal = 10_000m, TermMonths = 12,
            StartDate = new DateOnly(2025, 1, 1), Status = "Active",
        };
        db.FinContracts.Add(contract);
        db.FinInstallments.Add(new FinInstallment
        {
            Id = Guid.NewGuid(), ContractId = contract.Id, Sequence = 1, DueDate = new DateOnly(2025, 5, 16), PrincipalDue = 1_000m,
        });
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Returns the same instant on every read, so jobs see no time pass between steps.
    /// </summary>
    private sealed class FixedClock(DateTimeOffset now) : IClock
    {
        public DateTimeOffset UtcNow => now;
    }
}
