namespace LanreRen.Core.Bakery;

/// <summary>
/// One material needed by a production order: planned from the recipe, actual as consumed.
/// </summary>
public sealed class BakeryProductionMaterialLine
{
    public Guid Id { get; set; }
    public Guid ProductionOrderId { get; set; }
    public Guid ProductId { get; set; }
    public decimal PlannedQuantity { get; set; }
    public decimal ActualQuantity { get; set; }
    public string UnitOfMeasure { get; set; } = "EA";
}
