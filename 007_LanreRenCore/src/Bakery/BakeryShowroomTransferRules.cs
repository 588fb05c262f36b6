/*
 * Preview lists finished products with their on-hand balance in the finished warehouse. Transfer
 * turns the requested quantities into ledger entries: batch-aware issues from the finished
 * warehouse through BakeryFefoRules, plus one receipt per line into the showroom. Transfer only
 * builds the entries and returns them, so the caller must save them.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Inventory;

namespace LanreRen.Core.Bakery;

/// <summary>Preview and perform transfers from finished goods warehouse to showroom.</summary>
public static class BakeryShowroomTransferRules
{
    public static ShowroomTransferPreview Preview(
        Guid finishedWarehouseId,
        Guid showroomWarehouseId,
        IReadOnlyList<Product> products,
        IReadOnlyList<StockLedgerEntry> ledger,
        DateTimeOffset asOn,
        IReadOnlyList<Guid>? productFilter = null)
    {
        // A null or empty filter means every finished product is shown.
        var filter = productFilter is null ? new HashSet<Guid>() : productFilter.ToHashSet();
        var finished = products
            .Where(p => p.ProductKind == "FinishedProduct")
            .Where(p => filter.Count == 0 || filter.Contains(p.Id))
            .OrderBy(p => p.Code)
            .ToList();

        // Balances are taken from the finished warehouse only, as of asOn.
        var balances = StockEntryRules.BalanceByProductAsOn(ledger, asOn, finishedWarehouseId);
        var lines = finished.Select(p =>
        {
            // A product with no ledger rows shows 0 on hand and Ok false. Quantity starts at 0 in
            // every line.
            balances.TryGetValue(p.Id, out var available);
            return new ShowroomTransferLine(
                p.Id,
                0m,
                p.Code,
                p.LocalName ?? p.Name,
                available,
                available > 0);
        }).ToList();

        return new ShowroomTransferPreview(finishedWarehouseId, showroomWarehouseId, lines);
    }

    public static Result<IReadOnlyList<StockLedgerEntry>> Transfer(
        Guid tenantId,
        Guid companyId,
        Guid? branchId,
        Guid finishedWarehouseId,
        Guid showroomWarehouseId,
        IReadOnlyList<(Guid ProductId, decimal Quantity)> lines,
        IReadOnlyList<StockLedgerEntry> ledger,
        DateTimeOffset occurredAt,
        Guid? sourceId = null)
    {
        if (finishedWarehouseId == Guid.Empty || showroomWarehouseId == Guid.Empty)
        {
            return Result.Fail<IReadOnlyList<StockLedgerEntry>>("VALIDATION", "Finished and showroom warehouses are required.");
        }

        if (finishedWarehouseId == showroomWarehouseId)
        {
            return Result.Fail<IReadOnlyList<StockLedgerEntry>>("VALIDATION", "Showroom warehouse must differ from finished warehouse.");
        }

        var entries = new List<StockLedgerEntry>();
        // Keeping a working copy lets later lines see stock already issued by earlier ones. Two
        // lines for the same product therefore cannot take the same batch twice.
        var working = ledger.ToList();

        // Lines with a zero or negative quantity are skipped without error.
        foreach (var line in lines.Where(l => l.Quantity > 0m))
        {
            var issue = BakeryFefoRules.AllocateIssues(
                working,
                tenantId,
                companyId,
                branchId,
                line.ProductId,
                finishedWarehouseId,
                line.Quantity,
                "ShowroomTransfer",
                sourceId ?? Guid.Empty,
                occurredAt);

            // One failed allocation fails the whole transfer, and no entries are returned.
            if (!issue.IsSuccess)
            {
                return issue;
            }

            foreach (var entry in issue.Value)
            {
                entries.Add(entry);
                working.Add(entry);
            }

            // The receipt takes the batch code and expiry of the first issue entry that has them.
            // If the issue spans several batches, the showroom receives the whole quantity under
            // that one batch.
            var batchCode = issue.Value.FirstOrDefault(e => !string.IsNullOrWhiteSpace(e.BatchCode))?.BatchCode;
            var expiry = issue.Value.FirstOrDefault(e => e.ExpiryDate is not null)?.ExpiryDate;
            var receipt = BakeryFefoRules.Receipt(
                tenantId,
                companyId,
                branchId,
                line.ProductId,
                showroomWarehouseId,
                line.Quantity,
                batchCode,
                occurredAt,
                expiry,
                "ShowroomTransfer",
                sourceId ?? Guid.Empty,
                occurredAt);
            entries.Add(receipt);
            working.Add(receipt);
        }

        return Result.Ok<IReadOnlyList<StockLedgerEntry>>(entries);
    }
}
