/*
 * Holds the state rules for bakery recipes, production orders and dispatch runs. Recipes are
 * approved after checking for lines and a batch size. Production orders move through a fixed
 * transition table, and material plans are scaled from the recipe. Dispatch runs are checked line
 * by line at loading and at settlement, using the same 0.0001 margin as the driver rules.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Inventory;

namespace LanreRen.Core.Bakery;

public static class BakeryRecipeRules
{
    /// <summary>
    /// Approve does not check the current state, so an already approved recipe is simply approved
    /// again.
    /// </summary>
    public static Result Approve(BakeryRecipe recipe)
    {
        if (recipe.Lines.Count == 0)
        {
            return Result.Fail("VALIDATION", "Recipe requires at least one ingredient line.");
        }

        if (recipe.BatchSize <= 0)
        {
            return Result.Fail("VALIDATION", "Batch size must be positive.");
        }

        recipe.State = "Approved";
        recipe.UpdatedAt = DateTimeOffset.UtcNow;
        return Result.Ok();
    }
}

public static class BakeryProductionRules
{
    /// <summary>
    /// Each action is named by the state it leads to. Cancelled is reachable from every state
    /// before Completed, and Closed and Cancelled allow no further moves.
    /// </summary>
    private static readonly Dictionary<string, string[]> Transitions = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Draft"] = ["Approved", "Cancelled"],
        ["Approved"] = ["Released", "Cancelled"],
        ["Released"] = ["InProduction", "Cancelled"],
        ["InProduction"] = ["Completed", "Cancelled"],
        ["Completed"] = ["Closed"],
        ["Closed"] = [],
        ["Cancelled"] = []
    };

    public static Result Transition(BakeryProductionOrder order, string action)
    {
        // A state that is not in the table, including null-free unknown text, is rejected the same
        // way as a move that is not allowed.
        if (!Transitions.TryGetValue(order.State, out var allowed) ||
            !allowed.Contains(action, StringComparer.OrdinalIgnoreCase))
        {
            return Result.Fail("CONFLICT", $"Cannot move production order from {order.State} to {action}.");
        }

        // The action text is stored exactly as the caller gave it. Casing can therefore differ
        // from the table keys, which still works because lookups ignore case.
        order.State = action;
        order.UpdatedAt = DateTimeOffset.UtcNow;

        if (action.Equals("InProduction", StringComparison.OrdinalIgnoreCase))
        {
            // ??= keeps the first start time if the order is somehow entered twice.
            order.StartedAt ??= DateTimeOffset.UtcNow;
        }

        if (action.Equals("Completed", StringComparison.OrdinalIgnoreCase) ||
            action.Equals("Closed", StringComparison.OrdinalIgnoreCase))
        {
            // Closing also sets CompletedAt when the Completed step did not already set it.
            order.CompletedAt ??= DateTimeOffset.UtcNow;
        }

        return Result.Ok();
    }

    public static IReadOnlyList<BakeryProductionMaterialLine> BuildMaterialPlan(
        BakeryRecipe recipe,
        decimal plannedOutputQuantity)
    {
        if (recipe.BatchSize <= 0 || plannedOutputQuantity <= 0)
        {
            return Array.Empty<BakeryProductionMaterialLine>();
        }

        // Batch size 50 and planned output 100 give a factor of 2. An ingredient line of 3 with 5%
        // loss then plans 3 × 2 × 1.05 = 6.3.
        var factor = plannedOutputQuantity / recipe.BatchSize;
        return recipe.Lines
            .Select(line =>
            {
                var qty = decimal.Round(
                    line.Quantity * factor * (1m + line.ExpectedLossPercent / 100m),
                    4,
                    MidpointRounding.AwayFromZero);
                // Each call creates fresh line Ids, so building the plan twice gives unrelated
                // lines.
                return new BakeryProductionMaterialLine
                {
                    Id = Guid.NewGuid(),
                    ProductId = line.IngredientProductId,
                    PlannedQuantity = qty,
                    ActualQuantity = 0,
                    UnitOfMeasure = line.UnitOfMeasure
                };
            })
            .ToList();
    }
}

public static class BakeryDispatchRules
{
    /// <summary>
    /// Stops at the first line loaded above its ordered quantity; later lines are not checked.
    /// </summary>
    public static Result ValidateLoading(BakeryDispatchRun run)
    {
        foreach (var line in run.Lines)
        {
            if (line.LoadedQuantity > line.OrderedQuantity + 0.0001m)
            {
                return Result.Fail("VALIDATION", "Loaded quantity cannot exceed ordered quantity.");
            }
        }

        return Result.Ok();
    }

    /// <summary>
    /// Applies DeliverLine's limit to every line before the run is settled.
    /// </summary>
    public static Result ValidateSettlement(BakeryDispatchRun run)
    {
        foreach (var line in run.Lines)
        {
            if (line.DeliveredQuantity + line.ReturnedQuantity > line.LoadedQuantity + 0.0001m)
            {
                return Result.Fail("VALIDATION", "Delivered + returned cannot exceed loaded quantity.");
            }
        }

        return Result.Ok();
    }
}
