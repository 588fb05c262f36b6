namespace LanreRen.Core.Bakery;

/// <summary>
/// Flat projection of a catalog product with stock and cost figures.
/// </summary>
public sealed record ProductSummary(
    Guid Id,
    string Code,
    string Name,
    string LocalName,
    string UnitOfMeasure,
    decimal OnHand,
    decimal ReorderPoint,
    decimal StandardCost);
