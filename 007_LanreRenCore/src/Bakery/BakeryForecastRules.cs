/*
 * Forecasts demand for finished products from posted sales invoices in a lookback window and
 * scales it by a weekday index. It then suggests a quantity from the horizon demand, the reorder
 * point and stock on hand, and attaches the plan from BakeryMrpRules.Build. The first pass totals
 * sold quantity per product per calendar day. The second turns those totals into a seven-entry
 * weekday index per product. The third builds one forecast line per product that had sales, and
 * the lines are returned ordered by seasonal daily rate.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Commercial;
using LanreRen.Core.Inventory;

namespace LanreRen.Core.Bakery;

public static class BakeryForecastRules
{
    /// <summary>
    /// Maps DayOfWeek to positions 0 to 6 in the index arrays, with Sunday first.
    /// </summary>
    private static readonly DayOfWeek[] WeekOrder =
    [
        DayOfWeek.Sunday, DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday,
        DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday
    ];

    public static ForecastPlan Build(
        IReadOnlyList<CommercialInvoice> salesHistory,
        IReadOnlyList<BakeryRecipe> recipes,
        IReadOnlyList<Product> products,
        IReadOnlyList<StockLedgerEntry> ledger,
        int lookbackDays,
        int horizonWeeks,
        DateTimeOffset asOn,
        Guid? warehouseId = null)
    {
        // The clamped values (14 to 365 days, 1 to 12 weeks) are the ones reported in the plan and
        // passed to MRP.
        lookbackDays = Math.Clamp(lookbackDays, 14, 365);
        horizonWeeks = Math.Clamp(horizonWeeks, 1, 12);
        var from = asOn.AddDays(-lookbackDays);
        var productById = products.ToDictionary(p => p.Id);
        var dailyByProduct = new Dictionary<Guid, Dictionary<DateTime, decimal>>();
        var weekdayByProduct = new Dictionary<Guid, decimal[]>();

        // Direction and state must match these exact strings, and both ends of the date window are
        // inclusive.
        foreach (var inv in salesHistory.Where(i => i.Direction == "Sales" && i.State == "Posted" && i.InvoiceDate >= from && i.InvoiceDate <= asOn))
        {
            var day = inv.InvoiceDate.Date;
            foreach (var line in inv.Lines)
            {
                // Lines for unknown products or products that are not FinishedProduct are skipped,
                // so such products get no forecast line.
                if (!productById.TryGetValue(line.ProductId, out var product) || product.ProductKind != "FinishedProduct")
                {
                    continue;
                }

                if (!dailyByProduct.TryGetValue(line.ProductId, out var days))
                {
                    days = new Dictionary<DateTime, decimal>();
                    dailyByProduct[line.ProductId] = days;
                }

                days[day] = days.GetValueOrDefault(day) + line.Quantity;
            }
        }

        foreach (var (productId, days) in dailyByProduct)
        {
            // Divides by the whole lookback, days without sales included: 280 units over 28 days
            // gives 10 per day.
            var overallDaily = days.Values.Sum() / lookbackDays;
            var buckets = new decimal[7];
            var samples = new int[7];
            foreach (var kv in days)
            {
                var wd = Array.IndexOf(WeekOrder, kv.Key.DayOfWeek);
                if (wd >= 0)
                {
                    buckets[wd] += kv.Value;
                    samples[wd]++;
                }
            }

            var index = new decimal[7];
            for (var i = 0; i < 7; i++)
            {
                // Counts how often this weekday falls in the lookbackDays days ending on asOn's
                // date; 28 days gives 4 of each. Saturday sales of 80 then give an average of 20,
                // and an index of 2.0 against 10 per day.
                var weekdayDays = Enumerable.Range(0, lookbackDays).Count(d => asOn.Date.AddDays(-d).DayOfWeek == WeekOrder[i]);
                // A weekday with no sales is given the overall rate, so its index is 1 rather than
                // 0.
                var weekdayAvg = samples[i] == 0 ? overallDaily : buckets[i] / weekdayDays;
                // When the overall rate is zero or negative, every weekday index falls back to 1.
                index[i] = overallDaily <= 0 ? 1m : decimal.Round(weekdayAvg / overallDaily, 4);
            }

            weekdayByProduct[productId] = index;
        }

        var forecasts = new List<SeasonalForecastLine>();
        foreach (var (productId, days) in dailyByProduct)
        {
            var product = productById.GetValueOrDefault(productId);
            var overallDaily = days.Values.Sum() / lookbackDays;
            var index = weekdayByProduct.GetValueOrDefault(productId) ?? new decimal[7];
            // Only asOn's weekday index scales the rate used for the whole horizon.
            var anchor = Array.IndexOf(WeekOrder, asOn.DayOfWeek);
            if (anchor < 0)
            {
                anchor = 0;
            }

            var anchorIndex = index[anchor];
            var seasonalDaily = overallDaily * anchorIndex;
            var horizonDays = horizonWeeks * 7;
            // Stock on hand covers all batches in the given warehouse, or in every warehouse when
            // it is null; a product with no balance counts as 0.
            var onHand = LanreRen.Core.Inventory.StockEntryRules.BalanceByProductAsOn(ledger, asOn, warehouseId).GetValueOrDefault(productId);
            var reorder = product?.ReorderPoint ?? 0m;
            // Example: 10 per day times index 2.0 gives 20; over 2 weeks that is 280, plus a
            // reorder point of 30, minus 50 on hand, gives 260, never below zero.
            var suggested = Math.Max(0m, (seasonalDaily * horizonDays) + reorder - onHand);
            // Up to 8 whole weeks, oldest first; week w covers the 7 days before asOn's date minus
            // 7w days, so asOn's own day is left out.
            var weeklyHistory = Enumerable.Range(0, Math.Min(8, lookbackDays / 7)).Reverse().Select(w =>
            {
                var start = asOn.Date.AddDays(-7 * (w + 1));
                var end = start.AddDays(7);
                var qty = days.Where(d => d.Key >= start && d.Key < end).Sum(d => d.Value);
                return new WeeklyForecastBucket(w, start, qty);
            }).ToArray();
            forecasts.Add(new SeasonalForecastLine(
                productId,
                product?.Code ?? productId.ToString(),
                product?.Name ?? "—",
                decimal.Round(overallDaily, 4),
                decimal.Round(seasonalDaily, 4),
                decimal.Round(suggested, 4),
                weeklyHistory,
                index));
        }

        // MRP receives the horizon in days, not weeks.
        var mrp = BakeryMrpRules.Build(salesHistory, recipes, products, ledger, lookbackDays, horizonWeeks * 7, asOn, warehouseId);
        return new ForecastPlan(lookbackDays, horizonWeeks, forecasts.OrderByDescending(l => l.SeasonalDaily).ToArray(), mrp);
    }
}
