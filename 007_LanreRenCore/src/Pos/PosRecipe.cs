namespace LanreRen.Core.Pos;

/// <summary>
/// Ingredients used up by selling one unit of a product.
/// </summary>
public sealed class PosRecipe
{
    public Guid Id { get; set; }
    public Guid ProductId { get; set; }
    public List<PosRecipeLine> Lines { get; set; } = new();
}
