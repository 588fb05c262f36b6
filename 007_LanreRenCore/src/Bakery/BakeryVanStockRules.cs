/*
 * Moves bakery finished goods between a source warehouse, a van warehouse and a main warehouse by
 * building stock ledger entries, without changing the caller's ledger. Each operation copies the
 * ledger into a working list and asks BakeryFefoRules.AllocateIssues to draw each line's quantity
 * from stock. It appends the resulting issues so the next line sees the reduced balances. Loading
 * and return settlement pair each issue with a receipt at the destination warehouse, while
 * delivery only issues. SettleVanRun runs deliveries and then returns over one working ledger, and
 * VanBalances reads per-batch van quantities.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Inventory;

namespace LanreRen.Core.Bakery;

/// <summary>FEFO loading, delivery issues, and return settlement for van stock.</summary>
public static class BakeryVanStockRules
{
    public static Result<IReadOnlyList<StockLedgerEntry>> LoadDispatchToVan(
        BakeryDispatchRun run,
        BakeryVehicle vehicle,
        Guid sourceWarehouseId,
        Guid vanWarehouseId,
        IReadOnlyList<StockLedgerEntry> ledger,
        DateTimeOffset occurredAt)
    {
        if (vanWarehouseId == Guid.Empty || sourceWarehouseId == Guid.Empty)
        {
            return Result.Fail<IReadOnlyList<StockLedgerEntry>>("VALIDATION", "Source and van warehouses are required.");
        }

        // A van equal to the source would issue and receive the same stock in one warehouse, so it
        // is rejected before any allocation.
        if (sourceWarehouseId == vanWarehouseId)
        {
            return Result.Fail<IReadOnlyList<StockLedgerEntry>>("VALIDATION", "Van warehouse must differ from source.");
        }

        var entries = new List<StockLedgerEntry>();
        // Entries posted for earlier lines are added to this copy, so a later line for the same
        // product allocates against balances that are already reduced.
        var working = ledger.ToList();

        // Lines with a zero or negative loaded quantity produce no entries.
        foreach (var line in run.Lines.Where(l => l.LoadedQuantity > 0m))
        {
            var issue = BakeryFefoRules.AllocateIssues(
                working,
                run.TenantId,
                run.CompanyId,
                run.BranchId,
                line.ProductId,
                sourceWarehouseId,
                line.LoadedQuantity,
                "VanLoad",
                run.Id,
                occurredAt);

            if (!issue.IsSuccess)
            {
                // The first line that fails to allocate aborts the whole load, and entries built
                // for earlier lines are dropped rather than returned.
                return issue;
            }

            foreach (var entry in issue.Value)
            {
                entries.Add(entry);
                working.Add(entry);
            }

            // The van receipt takes the batch code of the first issued entry that has one, or the
            // line's own code if none does, and expiry comes the same way. For example, 10 units
            // drawn 6 from batch A and 4 from batch B are received as 10 under A.
            var batchCode = issue.Value.FirstOrDefault(e => !string.IsNullOrWhiteSpace(e.BatchCode))?.BatchCode ?? line.BatchCode;
            var expiry = issue.Value.FirstOrDefault(e => e.ExpiryDate is not null)?.ExpiryDate;
            var receipt = BakeryFefoRules.Receipt(
                run.TenantId,
                run.CompanyId,
                run.BranchId,
                line.ProductId,
                vanWarehouseId,
                line.LoadedQuantity,
                batchCode,
                occurredAt,
                expiry,
                "VanLoad",
                run.Id,
                occurredAt);
            entries.Add(receipt);
            working.Add(receipt);
            // The code is only written when the line had none, and SettleReturnsToMain later uses
            // it for the return receipt.
            line.BatchCode ??= batchCode;
        }

        return Result.Ok<IReadOnlyList<StockLedgerEntry>>(entries);
    }

    public static Result<IReadOnlyList<StockLedgerEntry>> IssueDeliveredFromVan(
        BakeryDispatchRun run,
        Guid vanWarehouseId,
        IReadOnlyList<StockLedgerEntry> ledger,
        DateTimeOffset occurredAt)
    {
        var entries = new List<StockLedgerEntry>();
        var working = ledger.ToList();

        // Only delivered quantities above zero are issued from the van, and no receipt is made
        // anywhere.
        foreach (var line in run.Lines.Where(l => l.DeliveredQuantity > 0m))
        {
            var issue = BakeryFefoRules.AllocateIssues(
                working,
                run.TenantId,
                run.CompanyId,
                run.BranchId,
                line.ProductId,
                vanWarehouseId,
                line.DeliveredQuantity,
                "VanDelivery",
                run.Id,
                occurredAt);

            if (!issue.IsSuccess)
            {
                return issue;
            }

            foreach (var entry in issue.Value)
            {
                entries.Add(entry);
                working.Add(entry);
            }
        }

        return Result.Ok<IReadOnlyList<StockLedgerEntry>>(entries);
    }

    public static Result<IReadOnlyList<StockLedgerEntry>> SettleReturnsToMain(
        BakeryDispatchRun run,
        Guid vanWarehouseId,
        Guid mainWarehouseId,
        IReadOnlyList<StockLedgerEntry> ledger,
        DateTimeOffset occurredAt)
    {
        var entries = new List<StockLedgerEntry>();
        var working = ledger.ToList();

        foreach (var line in run.Lines.Where(l => l.ReturnedQuantity > 0m))
        {
            var issue = BakeryFefoRules.AllocateIssues(
                working,
                run.TenantId,
                run.CompanyId,
                run.BranchId,
                line.ProductId,
                vanWarehouseId,
                line.ReturnedQuantity,
                "VanReturn",
                run.Id,
                occurredAt);

            if (!issue.IsSuccess)
            {
                return issue;
            }

            foreach (var entry in issue.Value)
            {
                entries.Add(entry);
                working.Add(entry);
            }

            // Returns are received under the line's batch code with no expiry, whatever batches
            // the van issue actually drew from.
            var batchCode = line.BatchCode;
            var receipt = BakeryFefoRules.Receipt(
                run.TenantId,
                run.CompanyId,
                run.BranchId,
                line.ProductId,
                mainWarehouseId,
                line.ReturnedQuantity,
                batchCode,
                occurredAt,
                null,
                "VanReturn",
                run.Id,
                occurredAt);
            // Unlike loading, the receipt stays out of the working list, because later lines here
            // only allocate from the van warehouse.
            entries.Add(receipt);
        }

        return Result.Ok<IReadOnlyList<StockLedgerEntry>>(entries);
    }

    /// <summary>Post deliveries and returns for a completed van run.</summary>
    public static Result<IReadOnlyList<StockLedgerEntry>> SettleVanRun(
        BakeryDispatchRun run,
        Guid vanWarehouseId,
        Guid finishedWarehouseId,
        IReadOnlyList<StockLedgerEntry> ledger,
        DateTimeOffset occurredAt)
    {
        var entries = new List<StockLedgerEntry>();
        var working = ledger.ToList();

        // Deliveries go first and their issues join the working ledger, so returns are allocated
        // from what is left on the van after deliveries. A failure at either stage returns that
        // failure with no entries.
        var deliveries = IssueDeliveredFromVan(run, vanWarehouseId, working, occurredAt);
        if (!deliveries.IsSuccess) return deliveries;
        entries.AddRange(deliveries.Value);
        working.AddRange(deliveries.Value);

        var returns = SettleReturnsToMain(run, vanWarehouseId, finishedWarehouseId, working, occurredAt);
        if (!returns.IsSuccess) return returns;
        entries.AddRange(returns.Value);

        return Result.Ok<IReadOnlyList<StockLedgerEntry>>(entries);
    }

    /// <summary>
    /// Takes batch balances as of asOn for the van warehouse and keeps only product, batch code and
    /// quantity.
    /// </summary>
    public static IReadOnlyList<VanStockLine> VanBalances(
        IReadOnlyList<StockLedgerEntry> ledger,
        Guid vanWarehouseId,
        DateTimeOffset asOn) =>
        BakeryFefoRules.BatchBalances(ledger, asOn, vanWarehouseId, null)
            .Select(b => new VanStockLine(b.ProductId, b.BatchCode, b.Quantity))
            .ToArray();
}

/// <summary>
/// One batch's quantity on a van as reported by VanBalances, and BatchCode may be null.
/// </summary>
public sealed record VanStockLine(Guid ProductId, string? BatchCode, decimal Quantity);
