/*
 * Manufacturing figures for a bakery dashboard, carried as one immutable record.
 */
namespace LanreRen.Core.Bakery;

public sealed record ManufacturingKpis(
    int ActiveOrders,
    decimal PlannedQuantity,
    decimal ActualQuantity,
    int WasteEntriesToday,
    int QualityFailsToday,
    int ApprovedRecipes);
