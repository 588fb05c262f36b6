/*
 * Checks that OperationalDataPurger.PurgeAsync deletes one company's invoices, orders and journals
 * along with their lines. The company's master data and the other demo company's journal must
 * stay. The purge must leave a "purge.transactions" audit entry. The result is serialized to JSON
 * so the test can read the counts by camelCase property name without binding to the result type.
 */
using System.Text.Json;
using LanreRen.Accounting;
using LanreRen.Infrastructure.Operations;
using LanreRen.Infrastructure.Persistence;
using LanreRen.Infrastructure.Seed;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Tests.Infrastructure;

public class OperationalDataPurgerTests : IClassFixture<DemoSeededDatabase>
{
    private static readonly Guid Company = DatabaseSeeder.DemoCompanyId;
    private readonly DemoSeededDatabase _db;

    public OperationalDataPurgerTests(DemoSeededDatabase db) => _db = db;

    [Fact]
    public async Task Purge_removes_the_company_transactions_and_keeps_its_masters_and_other_companies()
    {
        // Master counts are taken after the journals are added and before the purge, so any change
        // shows up in the comparison.
        int[] mastersBefore;
        await using (var db = _db.Open())
        {
            db.JournalEntries.Add(Journal(Company));
            // A matching entry in the second demo company, which must survive the purge.
            db.JournalEntries.Add(Journal(DatabaseSeeder.DemoSaCompanyId));
            await db.SaveChangesAsync();
            mastersBefore = await MasterCountsAsync(db);
        }

        JsonElement result;
        await using (var db = _db.Open())
            result = JsonSerializer.SerializeToElement(
                await OperationalDataPurger.PurgeAsync(db, DatabaseSeeder.DemoTenantId, Company, DatabaseSeeder.DemoUserId));

        var counts = result.GetProperty("counts");
        Assert.Equal((2, 2, 1, 1, 2), (counts.GetProperty("invoices").GetInt32(), counts.GetProperty("invoiceLines").GetInt32(),
            counts.GetProperty("orders").GetInt32(), counts.GetProperty("journals").GetInt32(), counts.GetProperty("journalLines").GetInt32()));
        await using var check = _db.Open();
        Assert.False(await check.Invoices.AnyAsync(x => x.CompanyId == Company));
        Assert.False(await check.Orders.AnyAsync(x => x.CompanyId == Company));
        Assert.False(await check.JournalEntries.AnyAsync(x => x.CompanyId == Company));
        // JournalLines is counted across all companies here. The two remaining lines are the other
        // company's entry.
        Assert.Equal(2, await check.JournalLines.CountAsync());
        Assert.True(await check.JournalEntries.AnyAsync(x => x.CompanyId == DatabaseSeeder.DemoSaCompanyId));
        // Arrays compare element by element, so each master table must keep its count.
        Assert.Equal(mastersBefore, await MasterCountsAsync(check));
        Assert.True(await check.AuditEntries.AnyAsync(a => a.CompanyId == Company && a.Action == "purge.transactions"));
    }

    private static async Task<int[]> MasterCountsAsync(LanreRenDbContext db) =>
    [
        await db.Branches.CountAsync(x => x.CompanyId == Company), await db.Parties.CountAsync(x => x.CompanyId == Company),
        await db.Products.CountAsync(x => x.CompanyId == Company), await db.Warehouses.CountAsync(x => x.CompanyId == Company),
        await db.Accounts.CountAsync(x => x.CompanyId == Company),
    ];

    /// <summary>
    /// Builds a balanced entry of 50 debit to 1010 and 50 credit to 4100. Both companies reuse the
    /// number JE-TEST-1.
    /// </summary>
    private static JournalEntry Journal(Guid companyId)
    {
        var id = Guid.NewGuid();
        return new JournalEntry
        {
            Id = id, TenantId = DatabaseSeeder.DemoTenantId, CompanyId = companyId, Number = "JE-TEST-1", Memo = "test", PostedAt = DateTimeOffset.UtcNow,
            Lines = [new JournalLine { Id = Guid.NewGuid(), JournalEntryId = id, AccountCode = "1010", Debit = 50m },
                     new JournalLine { Id = Guid.NewGuid(), JournalEntryId = id, AccountCode = "4100", Credit = 50m }],
        };
    }
}
