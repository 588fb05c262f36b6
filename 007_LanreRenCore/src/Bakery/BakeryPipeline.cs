/*
 * Builds the bakery workspace's flow-map snapshot from warehouses, products, the stock ledger,
 * production orders, dispatch runs and vehicles. Warehouse roles come from BakeryWarehouseRouting,
 * stock figures from ledger balances as of one instant, and production and dispatch figures from
 * order and run states. The result is five fixed stages in order: raw, production, finished, van,
 * showroom.
 */
using LanreRen.Core.Inventory;

namespace LanreRen.Core.Bakery;

/// <summary>
/// One workspace room in the flow map: raw -> production -> finished -> van -> showroom.
/// TotalQuantity aggregates only bakery products (those with a product kind).
/// </summary>
public sealed record PipelineStage(
    string StageId,
    string LabelAr,
    string LabelEn,
    Guid? WarehouseId,
    string? WarehouseCode,
    decimal TotalQuantity,
    int SkuCount,
    string? Detail);

/// <summary>Full value-chain snapshot backing the bakery workspace.</summary>
public sealed record BakeryPipeline(
    BakeryWarehouseMap Warehouses,
    IReadOnlyList<PipelineStage> Stages,
    int ActiveProductionOrders,
    int OpenDispatchRuns,
    int VanStockLines);

public static class BakeryPipelineEngine
{
    public static BakeryPipeline Build(
        IReadOnlyList<Warehouse> warehouses,
        IReadOnlyList<Product> products,
        IReadOnlyList<StockLedgerEntry> ledger,
        IReadOnlyList<BakeryProductionOrder> productionOrders,
        IReadOnlyList<BakeryDispatchRun> dispatchRuns,
        IReadOnlyList<BakeryVehicle> vehicles,
        DateTimeOffset asOn)
    {
        var map = BakeryWarehouseRouting.Resolve(warehouses);
        // Only products with a non-blank ProductKind count toward the raw, finished and showroom
        // totals, through bakeryIds.
        var bakeryProducts = products.Where(p => !string.IsNullOrWhiteSpace(p.ProductKind)).ToList();
        var bakeryIds = bakeryProducts.Select(p => p.Id).ToHashSet();

        // Approved orders count as active here, but the production stage quantity below sums only
        // Released and InProduction orders.
        int active = productionOrders.Count(o => o.State is "Released" or "InProduction" or "Approved");
        // Any run state other than Settled or Cancelled counts as open, including states not named
        // here.
        int openRuns = dispatchRuns.Count(r => r.State is not ("Settled" or "Cancelled"));

        decimal vanTotal = 0;
        int vanLines = 0;
        foreach (var v in vehicles.Where(v => v.IsActive))
        {
            // Active vehicles without a warehouse add nothing to van totals.
            if (v.WarehouseId is null) continue;
            var balances = BakeryVanStockRules.VanBalances(ledger, v.WarehouseId!.Value, asOn);
            vanTotal += balances.Sum(l => l.Quantity);
            // Van lines count only balances above zero, while vanTotal also adds zero and negative
            // balances.
            vanLines += balances.Count(l => l.Quantity > 0);
        }

        // A missing warehouse role yields 0 rather than an error, so the stage is still listed.
        decimal StockIn(Guid? warehouseId)
        {
            if (warehouseId is null) return 0;
            return StockEntryRules.BalanceAsOn(ledger, asOn, warehouseId)
                .Where(b => bakeryIds.Contains(b.Item1))
                .Sum(b => b.Item3);
        }

        // Counts only bakery SKUs with a positive balance; for balances 5, 0 and -2 the count is
        // 1.
        int StockSkus(Guid? warehouseId)
        {
            if (warehouseId is null) return 0;
            return StockEntryRules.BalanceAsOn(ledger, asOn, warehouseId)
                .Count(b => bakeryIds.Contains(b.Item1) && b.Item3 > 0);
        }

        // At most three order numbers are kept for the production stage detail text.
        var productionDetail = productionOrders
            .Where(o => o.State is "Released" or "InProduction")
            .Select(o => o.Number)
            .Take(3)
            .ToArray();

        var stages = new List<PipelineStage>
        {
            new("raw", "مخزن الخامات", "Raw materials", map.RawWarehouseId, map.RawWarehouseCode,
                StockIn(map.RawWarehouseId), StockSkus(map.RawWarehouseId), null),
            new("production", "خطوط الإنتاج", "Production lines", null, null,
                productionOrders.Where(o => o.State is "Released" or "InProduction").Sum(o => o.PlannedQuantity),
                active,
                productionDetail.Length > 0 ? string.Join(", ", productionDetail) : null),
            new("finished", "منتج تام", "Finished goods", map.FinishedWarehouseId, map.FinishedWarehouseCode,
                StockIn(map.FinishedWarehouseId), StockSkus(map.FinishedWarehouseId), null),
            new("van", "سيارات التوزيع", "Delivery vans", null, null,
                vanTotal, vanLines,
                map.VanWarehouses.Count > 0 ? string.Join(", ", map.VanWarehouses.Select(v => v.Item2)) : null),
            new("showroom", "معرض البيع / POS", "Showroom / POS", map.ShowroomWarehouseId, map.ShowroomWarehouseCode,
                StockIn(map.ShowroomWarehouseId), StockSkus(map.ShowroomWarehouseId), null),
        };

        // The van line count is both the van stage's SkuCount and the pipeline's VanStockLines.
        return new BakeryPipeline(map, stages, active, openRuns, vanLines);
    }
}
