/*
 * BakeryMrpRules.Build turns recent posted sales into a production suggestion per finished
 * product. It then explodes that suggestion through the approved recipe into raw-material
 * requirements and shortages, counting on-hand stock and reorder points. The inputs include a
 * draft sale, a sale outside the lookback window and a draft recipe, so a missing filter would
 * change the expected numbers.
 */
using LanreRen.Core.Bakery;
using LanreRen.Core.Commercial;
using LanreRen.Core.Inventory;

namespace LanreRen.Tests.Core;

public class BakeryMrpRulesTests
{
    [Fact]
    public void Build_suggests_production_from_posted_sales_and_explodes_it_into_material_shortages()
    {
        var asOn = new DateTimeOffset(2025, 3, 15, 0, 0, 0, TimeSpan.Zero);
        // Bread's reorder point adds 5 to its suggestion; flour has none, and sugar's 10 raises
        // its shortage.
        var bread = new Product { Id = Guid.NewGuid(), Code = "BRD", ProductKind = "FinishedProduct", ReorderPoint = 5m };
        var flour = new Product { Id = Guid.NewGuid(), Code = "FLR", ProductKind = "RawMaterial" };
        var sugar = new Product { Id = Guid.NewGuid(), Code = "SUG", ProductKind = "RawMaterial", ReorderPoint = 10m };
        // Local factory for one-line sales invoices of bread, dated daysAgo before asOn.
        CommercialInvoice Sale(string state, int daysAgo, decimal qty) => new()
        {
            Direction = "Sales", State = state, InvoiceDate = asOn.AddDays(-daysAgo),
            Lines = [new() { ProductId = bread.Id, Quantity = qty }],
        };
        var approved = new BakeryRecipe
        {
            Id = Guid.NewGuid(), FinishedProductId = bread.Id, State = "Approved", BatchSize = 10m,
            Lines =
            [
                new() { IngredientProductId = flour.Id, Quantity = 2m, ExpectedLossPercent = 5m },
                new() { IngredientProductId = sugar.Id, Quantity = 1m },
            ],
        };
        // Were this draft used, flour would need 23 × 1000, so the flour figure shows that only
        // the approved recipe counts.
        var draft = new BakeryRecipe
        {
            Id = Guid.NewGuid(), FinishedProductId = bread.Id, State = "Draft", BatchSize = 1m, EffectiveFrom = asOn,
            Lines = [new() { IngredientProductId = flour.Id, Quantity = 1000m }],
        };
        // On-hand stock dated a day before asOn, under an empty warehouse id.
        StockLedgerEntry OnHand(Product p, decimal qty) => new() { ProductId = p.Id, WarehouseId = Guid.Empty, Quantity = qty, OccurredAt = asOn.AddDays(-1) };

        // Only the posted 140 counts: the 1000 sale is a draft, and the 500 sale, 20 days back,
        // lies outside the 14-day lookback.
        var plan = BakeryMrpRules.Build(
            [Sale("Posted", 2, 140m), Sale("Draft", 2, 1000m), Sale("Posted", 20, 500m)],
            [approved, draft],
            [bread, flour, sugar],
            [OnHand(bread, 12m), OnHand(flour, 1m), OnHand(sugar, 4m)],
            lookbackDays: 14, horizonDays: 3, asOn);

        // 140 sold over 14 days = 10 a day; 3 days = 30, plus reorder 5, less 12 on hand = 23.
        var good = Assert.Single(plan.FinishedGoods);
        Assert.Equal((10m, 23m, approved.Id), (good.AvgDailySales, good.SuggestedProduction, good.RecipeId));
        // 23 / batch of 10 = 2.3 batches. Flour: 2 × 2.3 × 1.05 = 4.83, 1 on hand → short 3.83.
        // Sugar: 2.3 needed, 4 on hand, but the reorder point 10 asks for 6.
        var materials = plan.Materials.ToDictionary(m => m.ProductId);
        Assert.Equal((4.83m, 3.83m), (materials[flour.Id].RequiredQuantity, materials[flour.Id].NetShortage));
        Assert.Equal((2.3m, 6m), (materials[sugar.Id].RequiredQuantity, materials[sugar.Id].NetShortage));
    }
}
