namespace LanreRen.Core.Bakery;

/// <summary>
/// Converts between two units for a product.
/// </summary>
public sealed record UnitConversionRow(
    Guid Id,
    Guid ProductId,
    string ProductCode,
    string FromUnit,
    string ToUnit,
    decimal Factor);
