namespace LanreRen.Core.Bakery;

/// <summary>
/// Flattened BOM (recipe) header row with finished-product and ingredient details.
/// </summary>
public sealed record RecipeBomRow(
    Guid Id,
    string Code,
    string Name,
    string LocalName,
    string State,
    decimal BatchSize,
    string FinishedProductCode,
    string FinishedProductName,
    IReadOnlyList<RecipeIngredientRow> Ingredients);

/// <summary>
/// One ingredient line of a recipe.
/// </summary>
public sealed record RecipeIngredientRow(
    Guid ProductId,
    string ProductCode,
    string ProductName,
    decimal Quantity,
    string UnitOfMeasure);
