/*
 * Derives batch balances from stock ledger entries by summing their quantities per batch and
 * expiry date. RankFefoBatches orders the positive, unexpired balances by nearest expiry.
 * SuggestBatch picks from that ranking, and AvailableQuantity sums one batch directly from the
 * ledger without any expiry filter.
 */
using LanreRen.Core.Inventory;

namespace LanreRen.Core.Health;

/// <summary>
/// FEFO batch ranking and on-hand quantities from the stock ledger.
/// </summary>
public static class PharmacyInventoryOps
{
    /// <summary>Lists in-stock, unexpired batches by nearest expiry (FEFO); batches without expiry come last.</summary>
    public static IReadOnlyList<BatchBalance> RankFefoBatches(
        IEnumerable<StockLedgerEntry> ledger,
        Guid productId,
        Guid warehouseId,
        DateTimeOffset now)
    {
        // Batch codes are trimmed and upper-cased before grouping, so " ab1" and "AB1" merge. The
        // key also includes the expiry date, so one code with two expiry dates gives two balances.
        return ledger.Where(e => e.ProductId == productId && e.WarehouseId == warehouseId)
            .GroupBy(e => new { Batch = e.BatchCode?.Trim().ToUpperInvariant(), e.ExpiryDate })
            .Select(g => new BatchBalance(
                string.IsNullOrWhiteSpace(g.Key.Batch) ? null : g.Key.Batch,
                g.Key.ExpiryDate,
                g.Sum(x => x.Quantity)))
            .Where(b => b.Quantity > 0m && !HealthOps.IsExpired(b.ExpiryDate, now))
            .OrderBy(b => b.ExpiryDate ?? DateTimeOffset.MaxValue)
            .ThenBy(b => b.BatchCode)
            .ToList();
    }

    /// <summary>FEFO suggestion from ledger only — never auto-selects expired stock.</summary>
    public static FefoSuggestion? SuggestBatch(
        IEnumerable<StockLedgerEntry> ledger,
        Guid productId,
        Guid warehouseId,
        decimal quantityNeeded,
        DateTimeOffset now)
    {
        if (!PharmacyFeatureFlags.FefoSuggestEnabled || quantityNeeded <= 0m)
            return null;

        // Returns the earliest-expiring batch that alone covers the need. For example, needing 30
        // with batch A holding 20 (March) and batch B holding 50 (June) returns B with Sufficient
        // true.
        foreach (var b in RankFefoBatches(ledger, productId, warehouseId, now))
        {
            if (b.Quantity >= quantityNeeded)
                return new FefoSuggestion(b.BatchCode, b.ExpiryDate, b.Quantity, Sufficient: true);
        }

        // Here no single batch covers the need, so the ranking is rebuilt and the nearest-expiry
        // batch is offered with its smaller quantity. For example, needing 30 from batches of 20
        // and 10 returns the 20 batch with Sufficient false.
        var first = RankFefoBatches(ledger, productId, warehouseId, now).FirstOrDefault();
        if (first.Quantity <= 0m)
            return null;
        return new FefoSuggestion(first.BatchCode, first.ExpiryDate, first.Quantity, Sufficient: false);
    }

    /// <summary>Current on-hand for exact batch (null bucket when batch empty).</summary>
    public static decimal AvailableQuantity(
        IEnumerable<StockLedgerEntry> ledger,
        Guid productId,
        Guid warehouseId,
        string? batchCode)
    {
        // A blank batch code matches only entries whose batch is blank. The sum spans every expiry
        // date of the batch, including expired ones.
        var normalized = string.IsNullOrWhiteSpace(batchCode) ? null : batchCode.Trim().ToUpperInvariant();
        return ledger
            .Where(e => e.ProductId == productId && e.WarehouseId == warehouseId)
            .Where(e =>
            {
                var b = e.BatchCode?.Trim().ToUpperInvariant();
                return normalized is null ? string.IsNullOrWhiteSpace(b) : b == normalized;
            })
            .Sum(e => e.Quantity);
    }
}
