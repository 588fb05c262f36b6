/*
 * Immutable record of a line's product, description, quantity, notes and item group.
 */
namespace LanreRen.Core.Pos;

public sealed record PosKitchenLine(
    Guid LineId,
    Guid ProductId,
    string Description,
    decimal Quantity,
    string? Notes,
    string? ItemGroup);
