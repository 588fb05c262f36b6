using LanreRen.Core.Commercial;
using LanreRen.Core.Inventory;

namespace LanreRen.Core.Bakery;

/// <summary>One finished good's demand line in a production plan.</summary>
public sealed record MrpDemandLine(
    Guid ProductId, string ProductCode, string ProductName,
    decimal AvgDailySales, decimal OnHand, decimal SuggestedProduction, Guid? RecipeId);

/// <summary>One raw material / packaging line — total requirement, stock, shortage.</summary>
public sealed record MrpMaterialLine(
    Guid ProductId, string ProductCode, string ProductName,
    decimal RequiredQuantity, decimal OnHand, decimal NetShortage, decimal ReorderPoint);

/// <summary>The demand-driven production plan: what to make, and what's needed to make it.</summary>
public sealed record MrpPlan(
    int LookbackDays, int HorizonDays,
    IReadOnlyList<MrpDemandLine> FinishedGoods,
    IReadOnlyList<MrpMaterialLine> Materials);

/// <summary>
/// Demand-driven bakery production planning (MRP). Two sides: finished-good
/// demand is derived from posted sales history (average daily sale × horizon,
/// less on-hand, vs reorder point), and raw material demand is exploded from
/// each suggested batch through its approved recipe; then net-of-stock
/// shortages are computed.
/// </summary>
public static class BakeryMrpRules
{
    /// <summary>
    /// Builds the production plan from posted-sales demand, approved recipes
    /// and a stock ledger. Only finished goods with actual recent sales get a
    /// production suggestion — demand is what the shop actually sells.
    /// </summary>
    public static MrpPlan Build(
        IReadOnlyList<CommercialInvoice> salesHistory,
        IReadOnlyList<BakeryRecipe> recipes,
        IReadOnlyList<Product> products,
        IReadOnlyList<StockLedgerEntry> ledger,
        int lookbackDays,
        int horizonDays,
        DateTimeOffset asOn,
        Guid? warehouseId = null)
    {
        // Out-of-range inputs are pulled into range rather than rejected: a lookback of 3 becomes
        // 7, a horizon of 120 becomes 90. The plan reports the clamped values.
        lookbackDays = Math.Clamp(lookbackDays, 7, 365);
        horizonDays = Math.Clamp(horizonDays, 1, 90);
        var from = asOn.AddDays(-lookbackDays);

        var catalog = products.ToDictionary(p => p.Id);
        // Recipe state must match "Approved" exactly; any other state, or a case difference,
        // leaves the product without a recipe.
        var approved = recipes.Where(r => r.State == "Approved").ToList();
        // Where several approved recipes exist for one finished good, the one with the latest
        // EffectiveFrom on or before asOn wins.
        var recipeByFinished = approved
            .Where(r => r.EffectiveFrom <= asOn)
            .GroupBy(r => r.FinishedProductId)
            .Select(g => g.OrderByDescending(r => r.EffectiveFrom).First())
            .ToDictionary(r => r.FinishedProductId);

        // Finished-good demand from POSTED sales in the lookback window.
        var soldQty = new Dictionary<Guid, decimal>();
        // Invoices are filtered to the window from the lookback start up to asOn.
        foreach (var invoice in salesHistory.Where(i =>
                     i.Direction == "Sales" && i.State == "Posted" && i.InvoiceDate >= from && i.InvoiceDate <= asOn))
        {
            foreach (var line in invoice.Lines)
                soldQty[line.ProductId] = soldQty.GetValueOrDefault(line.ProductId) + line.Quantity;
        }

        var balances = StockEntryRules.BalanceByProductAsOn(ledger, asOn, warehouseId);
        var finishedGoods = new List<MrpDemandLine>();
        foreach (var kv in soldQty.Where(kv =>
                     catalog.TryGetValue(kv.Key, out var p) && p.ProductKind == "FinishedProduct"))
        {
            // The filter above guarantees a catalog hit here, so product is never null in this
            // loop.
            catalog.TryGetValue(kv.Key, out var product);
            balances.TryGetValue(kv.Key, out var onHand);
            // Dividing by the full window spreads sales over every day. For example, 140 sold over
            // 14 days is 10 a day, and with a 3-day horizon that is 30.
            var avgDaily = kv.Value / lookbackDays;
            var demand = avgDaily * horizonDays;
            var reorder = product?.ReorderPoint ?? 0m;
            // With a demand of 30, a reorder point of 5 and 12 on hand, the suggestion is 23.
            // Surplus stock gives 0, never a negative.
            var suggested = Math.Max(0m, demand + reorder - onHand);
            recipeByFinished.TryGetValue(kv.Key, out var recipe);

            finishedGoods.Add(new MrpDemandLine(
                kv.Key,
                product?.Code ?? kv.Key.ToString(),
                product?.Name ?? "—",
                decimal.Round(avgDaily, 4),
                onHand,
                decimal.Round(suggested, 4),
                recipe?.Id));
        }

        // Materials: explode every suggested batch through its recipe.
        var requirement = new Dictionary<Guid, decimal>();
        foreach (var line in finishedGoods.Where(f => f.SuggestedProduction > 0 && f.RecipeId is not null))
        {
            // Looks up the full recipe list by Id; the Id always comes from the approved set, so
            // First finds a match.
            var recipe = recipes.First(r => r.Id == line.RecipeId);
            foreach (var mat in BakeryProductionRules.BuildMaterialPlan(recipe, line.SuggestedProduction))
                requirement[mat.ProductId] = requirement.GetValueOrDefault(mat.ProductId) + mat.PlannedQuantity;
        }

        var materials = requirement.Select(kv =>
        {
            catalog.TryGetValue(kv.Key, out var product);
            balances.TryGetValue(kv.Key, out var onHand);
            var reorder = product?.ReorderPoint ?? 0m;
            var shortage = Math.Max(0m, kv.Value - onHand);
            // The shortage reported is the larger of the recipe gap and the refill to the reorder
            // point. With 50 required, 40 on hand and a reorder point of 60, that gives max(10,
            // 20) = 20.
            var toReorder = reorder > onHand ? reorder - onHand : 0m;
            return new MrpMaterialLine(
                kv.Key,
                product?.Code ?? kv.Key.ToString(),
                product?.Name ?? "—",
                decimal.Round(kv.Value, 4),
                onHand,
                decimal.Round(Math.Max(shortage, toReorder), 4),
                reorder);
        }).OrderByDescending(m => m.NetShortage).ToArray();

        return new MrpPlan(lookbackDays, horizonDays,
            finishedGoods.OrderByDescending(f => f.SuggestedProduction).ToArray(),
            materials);
    }
}
