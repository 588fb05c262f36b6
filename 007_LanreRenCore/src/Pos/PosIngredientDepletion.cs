/*
 * Turns a POS order into inventory issues for the ingredients it consumes. A caller first uses
 * ExplodeProductIds to learn which product recipes to load, then passes those recipes and the
 * current stock ledger to BuildIssues. BuildIssues totals the required quantity per ingredient
 * across all lines. It then allocates each total through BakeryFefoRules against the order's
 * warehouse. Products without a recipe are depleted as themselves, and combo lines deplete their
 * selections rather than their own product.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Bakery;
using LanreRen.Core.Inventory;

namespace LanreRen.Core.Pos;

/// <summary>Expands paid order lines into ledger issues from POS recipes (ingredient depletion).</summary>
public static class PosIngredientDepletion
{
    /// <summary>All product ids whose recipes must be loaded before building inventory issues.</summary>
    public static IReadOnlyList<Guid> ExplodeProductIds(PosOrder order)
    {
        // A set, so a product sold on several lines or combo slots is listed once; empty ids are
        // skipped.
        var ids = new HashSet<Guid>();
        foreach (var line in order.Lines)
        {
            if (line.ProductId != Guid.Empty)
                ids.Add(line.ProductId);
            var extras = PosLineExtras.Parse(line.ModifiersJson);
            var slots = extras?.Combo?.Selections;
            if (slots is null || slots.Count == 0)
                continue;
            foreach (var slot in extras!.Combo!.Selections)
            {
                if (slot.ProductId != Guid.Empty)
                    ids.Add(slot.ProductId);
            }
        }

        return ids.ToArray();
    }

    public static Result<IReadOnlyList<StockLedgerEntry>> BuildIssues(
        PosOrder order,
        IReadOnlyList<PosRecipe> recipes,
        IReadOnlyList<StockLedgerEntry> ledger,
        DateTimeOffset occurredAt)
    {
        // With no warehouse there is nothing to deplete, and the call returns success with no
        // entries.
        if (order.WarehouseId is null || order.WarehouseId == Guid.Empty)
            return Result.Ok<IReadOnlyList<StockLedgerEntry>>([]);

        // Recipes without lines are ignored, and when a product has several recipes the first one
        // in the list is used.
        var recipeByProduct = recipes
            .Where(r => r.Lines.Count > 0)
            .GroupBy(r => r.ProductId)
            .ToDictionary(g => g.Key, g => g.First());

        var requirements = new Dictionary<Guid, decimal>();
        foreach (var line in order.Lines)
        {
            var extras = PosLineExtras.Parse(line.ModifiersJson);
            var slots = extras?.Combo?.Selections;
            // Example: a combo line of quantity 2 holding a burger whose recipe uses 0.15 beef per
            // unit, plus a soda with no recipe, adds 0.3 beef and 2 soda; the combo's own
            // ProductId is not depleted.
            var isComboSale = slots is { Count: > 0 };

            if (!isComboSale)
            {
                if (recipeByProduct.ContainsKey(line.ProductId))
                    AccumulateRequirements(line.ProductId, line.Quantity, recipeByProduct, requirements);
                else if (line.ProductId != Guid.Empty)
                    requirements[line.ProductId] = requirements.GetValueOrDefault(line.ProductId) + line.Quantity;
            }

            if (isComboSale)
            {
                foreach (var slot in extras!.Combo!.Selections)
                {
                    if (recipeByProduct.ContainsKey(slot.ProductId))
                        AccumulateRequirements(slot.ProductId, line.Quantity, recipeByProduct, requirements);
                    else if (slot.ProductId != Guid.Empty)
                        requirements[slot.ProductId] = requirements.GetValueOrDefault(slot.ProductId) + line.Quantity;
                }
            }
        }

        if (requirements.Count == 0)
            return Result.Ok<IReadOnlyList<StockLedgerEntry>>([]);

        var allocated = new List<StockLedgerEntry>();
        // A copy of the ledger, so the caller's list is untouched while each allocation sees the
        // entries already issued for this order.
        var working = ledger.ToList();
        foreach (var (ingredientId, qty) in requirements)
        {
            var issue = BakeryFefoRules.AllocateIssues(
                working,
                order.TenantId,
                order.CompanyId,
                order.BranchId,
                ingredientId,
                order.WarehouseId.Value,
                qty,
                "PosIngredientDepletion",
                order.Id,
                occurredAt);
            // The first failed allocation fails the whole call and discards the entries allocated
            // for earlier ingredients.
            if (!issue.IsSuccess)
                return Result.Fail<IReadOnlyList<StockLedgerEntry>>(issue.Error!.Value.Code, issue.Error.Value.Message);
            allocated.AddRange(issue.Value!);
            working.AddRange(issue.Value!);
        }

        return Result.Ok<IReadOnlyList<StockLedgerEntry>>(allocated);
    }

    private static void AccumulateRequirements(
        Guid productId,
        decimal lineQuantity,
        IReadOnlyDictionary<Guid, PosRecipe> recipeByProduct,
        Dictionary<Guid, decimal> requirements)
    {
        if (!recipeByProduct.TryGetValue(productId, out var recipe))
            return;
        foreach (var ing in recipe.Lines)
        {
            // Recipe quantity is per unit sold, so it is scaled by the line quantity and summed
            // with other lines that need the same ingredient.
            var required = ing.Quantity * lineQuantity;
            requirements[ing.IngredientProductId] = requirements.GetValueOrDefault(ing.IngredientProductId) + required;
        }
    }
}
