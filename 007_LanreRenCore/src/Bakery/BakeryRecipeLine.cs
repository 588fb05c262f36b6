namespace LanreRen.Core.Bakery;

/// <summary>
/// One ingredient of a recipe, per recipe batch; ExpectedLossPercent is added on top when the
/// material plan is built.
/// </summary>
public sealed class BakeryRecipeLine
{
    public Guid Id { get; set; }
    public Guid RecipeId { get; set; }
    public Guid IngredientProductId { get; set; }
    public decimal Quantity { get; set; }
    public string UnitOfMeasure { get; set; } = "EA";
    public decimal ExpectedLossPercent { get; set; }
}
