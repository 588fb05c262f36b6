/*
 * Tests BakeryFefoRules.AllocateIssues against a small stock ledger. An issue must draw on stock
 * held in the chosen warehouse at the issue time, earliest expiry first. It either covers the
 * whole quantity with one negative entry per batch, or fails with CONFLICT and allocates nothing.
 */
using LanreRen.Core.Bakery;
using LanreRen.Core.Inventory;

namespace LanreRen.Tests.Core;

public class BakeryFefoRulesTests
{
    /// <summary>
    /// Random ids shared by every test in the class.
    /// </summary>
    private static readonly Guid Product = Guid.NewGuid(), Store = Guid.NewGuid(), OtherStore = Guid.NewGuid();
    private static readonly DateTimeOffset Day0 = new(2025, 5, 1, 6, 0, 0, TimeSpan.Zero);
    private static readonly DateTimeOffset IssueAt = Day0.AddDays(1);

    /// <summary>
    /// Builds one ledger row: a positive quantity is a receipt, a negative one an issue, and the
    /// expiry is given in days after Day0.
    /// </summary>
    private static StockLedgerEntry Row(Guid warehouse, string batch, int expiresInDays, decimal qty, DateTimeOffset at) => new()
    {
        ProductId = Product, WarehouseId = warehouse, BatchCode = batch,
        ExpiryDate = Day0.AddDays(expiresInDays), Quantity = qty, OccurredAt = at,
    };

    // Available at IssueAt in Store: B-SOON 3 (4 received, 1 issued) and B-LATE 5; the rest is
    // in another warehouse or arrives later.
    private static readonly StockLedgerEntry[] Ledger =
    [
        Row(Store, "B-LATE", 10, 5m, Day0),
        Row(Store, "B-SOON", 3, 4m, Day0),
        Row(Store, "B-SOON", 3, -1m, Day0),
        Row(OtherStore, "B-NEXT", 1, 100m, Day0),
        Row(Store, "B-FUTURE", 2, 100m, IssueAt.AddHours(1)),
    ];

    /// <summary>
    /// Fixes product, warehouse and time and passes fresh ids and a null for the remaining
    /// arguments, so only the quantity varies.
    /// </summary>
    private static LanreRen.BuildingBlocks.Result<IReadOnlyList<StockLedgerEntry>> Issue(decimal quantity) =>
        BakeryFefoRules.AllocateIssues(Ledger, Guid.NewGuid(), Guid.NewGuid(), null, Product, Store,
            quantity, "Dispatch", Guid.NewGuid(), IssueAt);

    [Fact]
    public void Issues_take_the_first_expiring_batch_first_from_stock_on_hand_in_that_warehouse()
    {
        // With 8 on hand, B-SOON (expiring day 3) gives all its 3 and B-LATE the remaining 3.
        // B-NEXT expires sooner but sits in the other warehouse, and B-FUTURE arrives after
        // IssueAt.
        var result = Issue(6m);

        Assert.True(result.IsSuccess);
        Assert.Equal([("B-SOON", -3m), ("B-LATE", -3m)], result.Value.Select(e => (e.BatchCode, e.Quantity)));
        Assert.All(result.Value, e =>
        {
            Assert.Equal(Store, e.WarehouseId);
            Assert.Equal(IssueAt, e.OccurredAt);
        });
        // Each issue entry carries the expiry date of the batch it draws from.
        Assert.Equal(Day0.AddDays(3), result.Value[0].ExpiryDate);
    }

    /// <summary>
    /// 8.00005 is expected to succeed with a total of exactly −8, so an excess that small over the
    /// 8 on hand is tolerated and does not appear in the entries. 9 is short by 1 and fails.
    /// </summary>
    [Theory]
    [InlineData(8.00005, true)]
    [InlineData(9, false)]
    public void A_shortfall_allocates_nothing(double quantity, bool covered)
    {
        var result = Issue((decimal)quantity);

        Assert.Equal(covered, result.IsSuccess);
        if (covered)
            Assert.Equal(-8m, result.Value.Sum(e => e.Quantity));
        else
            Assert.Equal("CONFLICT", result.Error!.Value.Code);
    }
}
