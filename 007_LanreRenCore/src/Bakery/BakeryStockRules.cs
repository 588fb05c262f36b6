/*
 * Checks that a warehouse holds enough of each required product as of a given time. Each product
 * is checked against balances from StockEntryRules. The first shortfall returns a CONFLICT that
 * names the product, the amount needed and the amount held.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Inventory;

namespace LanreRen.Core.Bakery;

public static class BakeryStockRules
{
    public static Result EnsureAvailable(
        IReadOnlyList<StockLedgerEntry> ledger,
        Guid warehouseId,
        IReadOnlyList<(Guid ProductId, decimal Quantity)> requirements,
        DateTimeOffset asOn)
    {
        var balances = StockEntryRules.BalanceByProductAsOn(ledger, asOn, warehouseId);
        foreach (var (productId, qty) in requirements)
        {
            // A product missing from the balances counts as 0. The 0.0001 margin lets a need of
            // 5.0001 pass against 5.
            balances.TryGetValue(productId, out var available);
            if (available + 0.0001m < qty)
            {
                return Result.Fail(
                    "CONFLICT",
                    $"Insufficient stock for product {productId} (need {qty:0.###}, have {available:0.###}).");
            }
        }

        return Result.Ok();
    }
}
