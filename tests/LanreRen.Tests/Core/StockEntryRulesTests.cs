/*
 * Checks balances summed from ledger rows up to a date, per product and warehouse pair or per
 * product, optionally for one warehouse. Also checks the posting rule that refuses to push a
 * touched product below zero.
 */
using LanreRen.Core.Inventory;

namespace LanreRen.Tests.Core;

public class StockEntryRulesTests
{
    private static readonly Guid P1 = Guid.NewGuid(), P2 = Guid.NewGuid(), W1 = Guid.NewGuid(), W2 = Guid.NewGuid();
    private static readonly DateTimeOffset Day1 = new(2025, 6, 1, 0, 0, 0, TimeSpan.Zero);

    private static StockLedgerEntry Row(Guid product, Guid warehouse, decimal qty, int day) =>
        new() { ProductId = product, WarehouseId = warehouse, Quantity = qty, OccurredAt = Day1.AddDays(day - 1) };

    [Fact]
    public void Balances_sum_the_rows_up_to_and_including_the_date()
    {
        // As on day 2: P1 at W1 is 10 - 3 = 7, P1 at W2 is 5, and P2's day-3 row is left out. Per
        // product, P1 is 7 + 5 = 12.
        StockLedgerEntry[] ledger = [Row(P1, W1, 10m, 1), Row(P1, W1, -3m, 2), Row(P1, W2, 5m, 2), Row(P2, W1, 7m, 3)];
        var asOn = Day1.AddDays(1);

        var byPair = StockEntryRules.BalanceAsOn(ledger, asOn).ToHashSet();
        Assert.Equal([(P1, W1, 7m), (P1, W2, 5m)], byPair);
        Assert.Equal([(P1, W2, 5m)], StockEntryRules.BalanceAsOn(ledger, asOn, W2));

        Assert.Equal(new Dictionary<Guid, decimal> { [P1] = 12m }, StockEntryRules.BalanceByProductAsOn(ledger, asOn));
        Assert.Equal(new Dictionary<Guid, decimal> { [P1] = 7m }, StockEntryRules.BalanceByProductAsOn(ledger, asOn, W1));
    }

    /// <summary>
    /// 5 on hand less 5 is 0 and passes, while less 6 gives -1 and is refused unless negatives are
    /// allowed.
    /// </summary>
    [Theory]
    [InlineData(-5, false, true)]
    [InlineData(-6, false, false)]
    [InlineData(-6, true, true)]
    public void Posting_may_not_leave_a_touched_product_below_zero(double issue, bool allowNegative, bool ok)
    {
        // 5 on hand by day 2; the receipt on day 3 is too late, and P2's negative balance is not touched.
        StockLedgerEntry[] existing = [Row(P1, W1, 5m, 1), Row(P1, W1, 100m, 3), Row(P2, W1, -4m, 1)];

        // Day1.AddDays(1) is day 2, the date the balance is checked at.
        var result = StockEntryRules.EnsureNonNegativeBalances(
            existing, [Row(P1, W1, (decimal)issue, 2)], Day1.AddDays(1), allowNegative);

        Assert.Equal(ok, result.IsSuccess);
        if (!ok) Assert.Equal("VALIDATION", result.Error!.Value.Code);
    }
}
