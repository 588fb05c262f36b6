/*
 * Models stock documents and turns them into signed ledger rows. Normalize canonicalizes kind and
 * state, drops empty lines and checks warehouses. Post refuses entries already posted, runs
 * Normalize, emits rows for each line and then marks the entry Posted. The balance helpers sum
 * ledger rows up to a cut-off. EnsureNonNegativeBalances adds proposed rows to existing ones and
 * refuses a change that drives a touched balance below zero. Post does not call it, so callers run
 * it on Post's rows themselves.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Inventory;

public sealed class StockEntry
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Number { get; set; } = string.Empty;
    /// <summary>
    /// Normalize keeps only the exact names Issue, Transfer and Adjust; anything else, including
    /// other casing, becomes Receipt.
    /// </summary>
    public string Kind { get; set; } = "Receipt";
    public Guid WarehouseId { get; set; }
    public Guid? ToWarehouseId { get; set; }
    public DateTimeOffset EntryDate { get; set; }
    public string Memo { get; set; } = string.Empty;
    public string State { get; set; } = "Draft";
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? PostedAt { get; set; }
    public List<StockEntryLine> Lines { get; set; } = [];
}

public sealed class StockEntryLine
{
    public Guid Id { get; set; }
    public Guid StockEntryId { get; set; }
    public Guid ProductId { get; set; }
    public decimal Quantity { get; set; }
    public string? Notes { get; set; }
}

public static class StockEntryRules
{
    /// <summary>
    /// Edits the entry in place before checking, so a failing entry is still left trimmed,
    /// canonicalized and stripped of empty lines.
    /// </summary>
    public static Result Normalize(StockEntry entry)
    {
        entry.Kind = entry.Kind.Trim() switch
        {
            "Issue" => "Issue",
            "Transfer" => "Transfer",
            "Adjust" => "Adjust",
            _ => "Receipt"
        };
        entry.Memo = entry.Memo.Trim();
        entry.State = string.Equals(entry.State, "Posted", StringComparison.OrdinalIgnoreCase) ? "Posted" : "Draft";
        // Lines with no product or a zero quantity are dropped; if none remain, the entry fails.
        entry.Lines = entry.Lines.Where(l => l.ProductId != Guid.Empty && l.Quantity != 0).ToList();
        if (entry.WarehouseId == Guid.Empty) return Result.Fail("VALIDATION", "Warehouse is required.");
        if (entry.Kind == "Transfer" && (entry.ToWarehouseId is null || entry.ToWarehouseId == entry.WarehouseId))
            return Result.Fail("VALIDATION", "Transfer requires a different destination warehouse.");
        return entry.Lines.Count == 0 ? Result.Fail("VALIDATION", "At least one stock line is required.") : Result.Ok();
    }

    /// <summary>
    /// Turns a draft entry into ledger rows and marks it Posted with PostedAt set to now. The entry
    /// is marked only when every check passes.
    /// </summary>
    public static Result<List<StockLedgerEntry>> Post(StockEntry entry, DateTimeOffset now)
    {
        // This check must run before Normalize. Normalize does not reject the Posted state, so
        // without this check an entry already posted would be posted again.
        if (string.Equals(entry.State, "Posted", StringComparison.OrdinalIgnoreCase))
            return Result.Fail<List<StockLedgerEntry>>("CONFLICT", "Stock entry is already posted.");
        var normalized = Normalize(entry);
        if (!normalized.IsSuccess) return Result.Fail<List<StockLedgerEntry>>(normalized.Error!.Value.Code, normalized.Error!.Value.Message);

        var rows = new List<StockLedgerEntry>();
        foreach (var line in entry.Lines)
        {
            // The quantity's sign chooses direction only for Adjust; Receipt and Transfer add the
            // absolute quantity, and Issue removes it. Example: an Issue of 5 or -5 gives -5, an
            // Adjust of -2 gives -2, and a Transfer of 3 gives -3 at the source and +3 at the
            // destination.
            var qty = Math.Abs(line.Quantity);
            if (entry.Kind == "Receipt" || (entry.Kind == "Adjust" && line.Quantity > 0))
                rows.Add(Ledger(entry, line.ProductId, entry.WarehouseId, qty, now));
            else if (entry.Kind == "Issue" || (entry.Kind == "Adjust" && line.Quantity < 0))
                rows.Add(Ledger(entry, line.ProductId, entry.WarehouseId, -qty, now));
            else if (entry.Kind == "Transfer")
            {
                rows.Add(Ledger(entry, line.ProductId, entry.WarehouseId, -qty, now));
                // Normalize has already required a destination here.
                rows.Add(Ledger(entry, line.ProductId, entry.ToWarehouseId!.Value, qty, now));
            }
        }

        entry.State = "Posted";
        entry.PostedAt = now;
        return Result.Ok(rows);
    }

    /// <summary>
    /// Returns sums per (product, warehouse) of rows at or before asOn, optionally limited to one
    /// warehouse, ordered by product. Pairs that net to zero are still listed.
    /// </summary>
    public static IReadOnlyList<(Guid ProductId, Guid WarehouseId, decimal Qty)> BalanceAsOn(
        IEnumerable<StockLedgerEntry> ledger,
        DateTimeOffset asOn,
        Guid? warehouseId = null)
        => ledger
            .Where(row => row.OccurredAt <= asOn && (warehouseId is null || row.WarehouseId == warehouseId))
            .GroupBy(row => new { row.ProductId, row.WarehouseId })
            .Select(g => (g.Key.ProductId, g.Key.WarehouseId, g.Sum(x => x.Quantity)))
            .OrderBy(x => x.ProductId)
            .ToArray();

    /// <summary>
    /// Sums rows up to and including asOn per product, over one warehouse or, when warehouseId is
    /// null, over all warehouses. A product with no rows is absent, so lookups should fall back
    /// to zero.
    /// </summary>
    public static IReadOnlyDictionary<Guid, decimal> BalanceByProductAsOn(
        IEnumerable<StockLedgerEntry> ledger,
        DateTimeOffset asOn,
        Guid? warehouseId = null)
        => ledger
            .Where(row => row.OccurredAt <= asOn && (warehouseId is null || row.WarehouseId == warehouseId))
            .GroupBy(row => row.ProductId)
            .ToDictionary(g => g.Key, g => g.Sum(x => x.Quantity));

    /// <summary>
    /// Checks that posting the proposed rows leaves no product below zero in any warehouse the
    /// proposal touches, counting existing rows up to and including asOn. Pairs the proposal does
    /// not touch are not checked. With allowNegative the check is skipped.
    /// </summary>
    public static Result EnsureNonNegativeBalances(
        IEnumerable<StockLedgerEntry> existingLedger,
        IEnumerable<StockLedgerEntry> proposedEntries,
        DateTimeOffset asOn,
        bool allowNegative)
    {
        if (allowNegative) return Result.Ok();

        // Materialized once because it is enumerated both for the touched set and in the sum.
        var proposed = proposedEntries.ToList();
        var touched = proposed.Select(row => (row.ProductId, row.WarehouseId)).ToHashSet();
        if (touched.Count == 0) return Result.Ok();

        // Only existing rows are cut off at asOn; proposed rows count whatever their OccurredAt.
        // Example: existing +10 and proposed -12 for the same pair sum to -2 and fail with
        // "balance would be -2".
        var balances = existingLedger
            .Where(row => row.OccurredAt <= asOn && touched.Contains((row.ProductId, row.WarehouseId)))
            .Concat(proposed)
            .GroupBy(row => (row.ProductId, row.WarehouseId))
            .Select(g => (g.Key.ProductId, g.Key.WarehouseId, Quantity: g.Sum(x => x.Quantity)))
            .OrderBy(b => b.ProductId)
            .ThenBy(b => b.WarehouseId);

        // Balances are ordered by product and then warehouse, so the failure reported is the first
        // negative pair in that order.
        foreach (var balance in balances)
        {
            if (balance.Quantity < 0)
                return Result.Fail(
                    "VALIDATION",
                    $"Insufficient stock for product {balance.ProductId} in warehouse {balance.WarehouseId} (balance would be {balance.Quantity:0.###}).");
        }

        return Result.Ok();
    }

    /// <summary>
    /// Builds one ledger row that copies the entry's tenant, company and branch. Reason reads like
    /// "StockEntry:Transfer:ST-7", and OccurredAt falls back to now when EntryDate is unset.
    /// </summary>
    private static StockLedgerEntry Ledger(StockEntry entry, Guid productId, Guid warehouseId, decimal quantity, DateTimeOffset now) => new()
    {
        Id = Guid.NewGuid(),
        TenantId = entry.TenantId,
        CompanyId = entry.CompanyId,
        BranchId = entry.BranchId,
        ProductId = productId,
        WarehouseId = warehouseId,
        Quantity = quantity,
        Reason = $"StockEntry:{entry.Kind}:{entry.Number}",
        SourceId = entry.Id,
        OccurredAt = entry.EntryDate == default ? now : entry.EntryDate
    };
}
