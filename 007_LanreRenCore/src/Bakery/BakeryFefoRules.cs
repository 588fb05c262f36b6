/*
 * Works out per-batch stock balances from the stock ledger and uses them to issue stock
 * earliest-expiry-first, and builds the receipt entries that create batches. BatchBalances totals
 * ledger rows up to a date by product, warehouse, batch code and expiry date. It drops empty
 * balances and orders what is left by expiry, then by batch code. AllocateIssues walks that order
 * and takes from each batch until the requested quantity is covered. It returns negative ledger
 * entries, or a CONFLICT failure when stock runs short.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Inventory;

namespace LanreRen.Core.Bakery;

/// <summary>
/// One balance per distinct product, warehouse, batch code and expiry date, so one batch code with
/// two expiry dates gives two balances.
/// </summary>
public sealed record BatchBalance(Guid ProductId, Guid WarehouseId, string BatchCode, DateTimeOffset? ExpiryDate, decimal Quantity);

public static class BakeryFefoRules
{
    public static IReadOnlyList<BatchBalance> BatchBalances(
        IReadOnlyList<StockLedgerEntry> ledger,
        DateTimeOffset asOn,
        Guid? warehouseId = null,
        Guid? productId = null)
    {
        // Rows stamped exactly at asOn are counted; a null warehouse or product filter means every
        // warehouse or product.
        return ledger
            .Where(row => row.OccurredAt <= asOn
                && (warehouseId is null || row.WarehouseId == warehouseId)
                && (productId is null || row.ProductId == productId))
            .GroupBy(row => new { row.ProductId, row.WarehouseId, row.BatchCode, row.ExpiryDate })
            .Select(g => new BatchBalance(g.Key.ProductId, g.Key.WarehouseId, g.Key.BatchCode, g.Key.ExpiryDate, g.Sum(x => x.Quantity)))
            .Where(b => b.Quantity > 0.0001m)
            .OrderBy(b => b.ExpiryDate ?? DateTimeOffset.MaxValue)
            .ThenBy(b => b.BatchCode)
            .ToArray();
    }

    public static Result<IReadOnlyList<StockLedgerEntry>> AllocateIssues(
        IReadOnlyList<StockLedgerEntry> ledger,
        Guid tenantId,
        Guid companyId,
        Guid? branchId,
        Guid productId,
        Guid warehouseId,
        decimal quantity,
        string reason,
        Guid sourceId,
        DateTimeOffset occurredAt)
    {
        // A zero or negative request succeeds with no entries.
        if (quantity <= 0m)
        {
            return Result.Ok<IReadOnlyList<StockLedgerEntry>>([]);
        }

        // Balances are taken as of the issue time, for just this product and warehouse.
        var batches = BatchBalances(ledger, occurredAt, warehouseId, productId);
        var remaining = quantity;
        var allocations = new List<StockLedgerEntry>();
        foreach (var batch in batches)
        {
            if (remaining <= 0m)
            {
                break;
            }

            // Example: a need of 10 against batches of 4 (earlier expiry) and 8 gives entries of
            // -4 and -6, and the second batch keeps 2.
            var take = Math.Min(batch.Quantity, remaining);
            allocations.Add(new StockLedgerEntry
            {
                Id = Guid.NewGuid(),
                TenantId = tenantId,
                CompanyId = companyId,
                BranchId = branchId,
                ProductId = productId,
                WarehouseId = warehouseId,
                Quantity = -take,
                BatchCode = batch.BatchCode,
                ExpiryDate = batch.ExpiryDate,
                Reason = reason,
                SourceId = sourceId,
                OccurredAt = occurredAt
            });
            remaining -= take;
        }

        // Uses the same tolerance as the balance filter; on a shortfall none of the partial
        // allocations are returned.
        if (remaining > 0.0001m)
        {
            return Result.Fail<IReadOnlyList<StockLedgerEntry>>("CONFLICT", $"Insufficient batch stock for product {productId} (need {quantity:0.###}, short {remaining:0.###}).");
        }

        return Result.Ok<IReadOnlyList<StockLedgerEntry>>(allocations);
    }

    public static StockLedgerEntry Receipt(
        Guid tenantId,
        Guid companyId,
        Guid? branchId,
        Guid productId,
        Guid warehouseId,
        decimal quantity,
        string batchCode,
        DateTimeOffset? productionDate,
        DateTimeOffset? expiryDate,
        string reason,
        Guid sourceId,
        DateTimeOffset occurredAt)
    {
        // The only builder here that sets ProductionDate; the entry is returned, and the caller
        // must add it to a ledger.
        return new StockLedgerEntry
        {
            Id = Guid.NewGuid(),
            TenantId = tenantId,
            CompanyId = companyId,
            BranchId = branchId,
            ProductId = productId,
            WarehouseId = warehouseId,
            Quantity = quantity,
            BatchCode = batchCode,
            ProductionDate = productionDate,
            ExpiryDate = expiryDate,
            Reason = reason,
            SourceId = sourceId,
            OccurredAt = occurredAt
        };
    }
}
