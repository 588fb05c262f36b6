namespace LanreRen.Core.Pos;

/// <summary>
/// Quantity of one ingredient per unit sold.
/// </summary>
public sealed class PosRecipeLine
{
    public Guid Id { get; set; }
    public Guid RecipeId { get; set; }
    public Guid IngredientProductId { get; set; }
    public decimal Quantity { get; set; }
}
