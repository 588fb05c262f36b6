using LanreRen.Core.Commercial;
using LanreRen.Core.Inventory;

namespace LanreRen.Core.Bakery;

/// <summary>
/// Bakery &amp; retail analytics — FEFO stock ageing,
/// WAC cost variance and per-product margin, all computed from the existing
/// perpetual <see cref="StockLedgerEntry"/> ledger (no duplicated state)
/// and guarded by <see cref="BakeryFefoRules.BatchBalances"/>.
/// </summary>
public static class BakeryReportEngine
{
    /// <summary>
    /// FEFO view — every open batch with a positive balance and its days to
    /// expiry as of <paramref name="asOn"/>, earliest-expiring batch first
    /// (undated batches last), so short-shelf-life stock always surfaces first.
    /// </summary>
    public static IReadOnlyList<FefoRow> Fefo(
        IReadOnlyList<StockLedgerEntry> ledger,
        IReadOnlyList<Product> products,
        DateTimeOffset asOn,
        Guid? warehouseId = null)
    {
        // ToDictionary throws on a duplicate product id, so the product list must hold each id
        // once.
        var catalog = products.ToDictionary(p => p.Id);
        // Days are counted between calendar dates taken from each value's own offset, so a batch
        // expiring later today gives 0 and one that expired yesterday gives -1.
        var today = asOn.Date;
        return BakeryFefoRules.BatchBalances(ledger, asOn, warehouseId)
            .Where(b => catalog.ContainsKey(b.ProductId))
            .Select(b =>
            {
                // The earlier filter guarantees a hit here, so the null fallbacks below only
                // matter if that filter is removed.
                catalog.TryGetValue(b.ProductId, out var product);
                // Casting truncates any fractional day toward zero; undated batches keep a null
                // day count rather than a sentinel number.
                int? days = b.ExpiryDate.HasValue ? (int)(b.ExpiryDate.Value.Date - today).TotalDays : null;
                return new FefoRow(
                    b.ProductId, product?.Code ?? b.ProductId.ToString(), product?.Name ?? "—",
                    b.WarehouseId, b.BatchCode, b.ExpiryDate, b.Quantity, days);
            })
            .OrderBy(r => r.ExpiryDate ?? DateTimeOffset.MaxValue)
            .ThenBy(r => r.ProductCode)
            .ToArray();
    }

    /// <summary>
    /// WAC cost-variance view — every stock product with a standard cost,
    /// the actual WAC vs the standard and the absolute/percentage variance.
    /// </summary>
    public static IReadOnlyList<CostVarianceRow> CostVariance(
        IReadOnlyList<Product> products) =>
        products.Where(p => p.Type == "Stock" && p.StandardCost > 0)
            .Select(p =>
            {
                var actual = p.Cost;
                var variance = actual - p.StandardCost;
                // The filter already excludes a zero standard cost; the guard keeps the division
                // safe if that filter is relaxed. Example: standard 2.00, WAC 2.30 gives variance
                // 0.30 and 15.00 percent.
                var percent = p.StandardCost == 0 ? 0m : variance / p.StandardCost * 100m;
                return new CostVarianceRow(
                    p.Id, p.Code, p.Name, p.StandardCost, actual, variance, decimal.Round(percent, 2));
            })
            .OrderByDescending(r => Math.Abs(r.VariancePercent))
            .ToArray();

    /// <summary>
    /// Per-product profitability over POSTED sales invoices — quantity,
    /// revenue, COGS (at the product's current WAC) and gross margin,
    /// most profitable product first, from the existing invoice lines.
    /// </summary>
    public static IReadOnlyList<ProfitabilityRow> ProductProfitability(
        IReadOnlyList<CommercialInvoice> invoices, IReadOnlyList<Product> products)
    {
        var catalog = products.ToDictionary(p => p.Id);
        // product → (quantity, revenue, cogs)
        var totals = new Dictionary<Guid, (decimal Qty, decimal Revenue, decimal Cogs)>();

        foreach (var invoice in invoices.Where(i => i.Direction == "Sales"
                                                    && i.State == "Posted"))
        {
            foreach (var line in invoice.Lines)
            {
                // Lines whose product is not in the list are dropped entirely, so they add to
                // neither revenue nor quantity.
                if (!catalog.TryGetValue(line.ProductId, out var product))
                {
                    continue;
                }
                // A missing key leaves the tuple at its default of zeros, so the first line for a
                // product starts from zero totals.
                totals.TryGetValue(line.ProductId, out var acc);
                acc.Qty += line.Quantity;
                acc.Revenue += line.LineAmount;
                // COGS uses today's cost for every line regardless of when the invoice was posted,
                // so historical margins move whenever the WAC moves.
                acc.Cogs += line.Quantity * product.Cost;
                // The tuple is a value type; the updated copy must be written back or the sums are
                // lost.
                totals[line.ProductId] = acc;
            }
        }

        return totals.Select(kv =>
            {
                catalog.TryGetValue(kv.Key, out var product);
                var profit = kv.Value.Revenue - kv.Value.Cogs;
                // A product with zero revenue, such as free or fully discounted lines, reports a 0
                // margin instead of dividing by zero. Example: revenue 100, COGS 60 gives profit
                // 40 and margin 40.00.
                var margin = kv.Value.Revenue == 0 ? 0m : profit / kv.Value.Revenue * 100m;
                return new ProfitabilityRow(
                    kv.Key, product?.Code ?? kv.Key.ToString(), product?.Name ?? "—",
                    kv.Value.Qty, kv.Value.Revenue, kv.Value.Cogs, profit, decimal.Round(margin, 2));
            })
            .OrderByDescending(r => r.GrossProfit)
            .ToArray();
    }

    /// <summary>
    /// Gross profitability per delivery route over SETTLED dispatch runs:
    /// delivered revenue at the selling price less COGS at the product's
    /// current WAC cost.
    /// </summary>
    public static IReadOnlyList<RouteProfitRow> RouteProfitability(
        IReadOnlyList<BakeryRoute> routes, IReadOnlyList<BakeryDispatchRun> runs,
        IReadOnlyList<Product> products)
    {
        var catalog = products.ToDictionary(p => p.Id);
        var routeMap = routes.ToDictionary(r => r.Id);

        // Runs without a route are left out and never appear under any route row.
        return runs.Where(r => r.RouteId.HasValue && r.State == "Settled")
            .GroupBy(r => r.RouteId!.Value)
            .Select(g =>
            {
                routeMap.TryGetValue(g.Key, out var route);
                decimal delivered = 0m, returned = 0m, revenue = 0m, cogs = 0m;
                foreach (var run in g)
                {
                    foreach (var line in run.Lines)
                    {
                        // Quantities are summed for every line, but revenue and COGS only for
                        // lines whose product is known, so quantity totals can include unpriced
                        // stock.
                        delivered += line.DeliveredQuantity;
                        returned += line.ReturnedQuantity;
                        if (catalog.TryGetValue(line.ProductId, out var p))
                        {
                            // Revenue uses the current list sale price times delivered quantity;
                            // returned quantity does not reduce revenue or COGS here.
                            revenue += line.DeliveredQuantity * p.SalePrice;
                            cogs += line.DeliveredQuantity * p.Cost;
                        }
                    }
                }
                var profit = revenue - cogs;
                var margin = revenue == 0 ? 0m : profit / revenue * 100m;
                return new RouteProfitRow(
                    g.Key, route?.Code ?? g.Key.ToString(), route?.Name ?? "—",
                    g.Count(), delivered, returned, revenue, cogs, profit, decimal.Round(margin, 2));
            })
            .OrderByDescending(r => r.GrossProfit)
            .ToArray();
    }

    /// <summary>One open batch on the ageing ladder; <see cref="DaysToExpiry"/> is
    /// negative once expired.</summary>
    public sealed record FefoRow(
        Guid ProductId, string ProductCode, string ProductName, Guid WarehouseId,
        string BatchCode, DateTimeOffset? ExpiryDate, decimal Quantity, int? DaysToExpiry);

    /// <summary>One product's WAC-vs-standard variance.</summary>
    public sealed record CostVarianceRow(
        Guid ProductId, string ProductCode, string ProductName,
        decimal StandardCost, decimal ActualCost, decimal Variance, decimal VariancePercent);

    /// <summary>One product's posted-sales margin.</summary>
    public sealed record ProfitabilityRow(
        Guid ProductId, string ProductCode, string ProductName,
        decimal QuantitySold, decimal Revenue, decimal Cogs, decimal GrossProfit,
        decimal MarginPercent);

    /// <summary>One route's settled-run margin — delivered revenue vs WAC COGS
    /// ("tracking profitability per delivery route").</summary>
    public sealed record RouteProfitRow(
        Guid RouteId, string RouteCode, string RouteName, int DispatchCount,
        decimal DeliveredQuantity, decimal ReturnedQuantity, decimal Revenue,
        decimal Cogs, decimal GrossProfit, decimal MarginPercent);
}
