/*
 * Carries the preview built by BakeryShowroomTransferRules.Preview: both warehouse ids plus one
 * line per finished product.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Inventory;

namespace LanreRen.Core.Bakery;

public sealed record ShowroomTransferPreview(
    Guid FinishedWarehouseId,
    Guid ShowroomWarehouseId,
    IReadOnlyList<ShowroomTransferLine> Lines);

/// <summary>
/// OnHand is the finished-warehouse balance, and Ok is true only when that balance is above zero.
/// </summary>
public sealed record ShowroomTransferLine(
    Guid ProductId,
    decimal Quantity,
    string ProductCode,
    string ProductName,
    decimal OnHand,
    bool Ok);
