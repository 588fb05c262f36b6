/*
 * Immutable records describe production for display: orders are grouped into per-shift line
 * boards, and those boards are combined with KPIs, MRP suggestions, material shortages and recipes
 * into one dashboard snapshot.
 */
namespace LanreRen.Core.Bakery;

// Rol-bazli uretim ekranlarinin ortak, salt okunur veri modelleri.

public sealed record ProductionLineOrder(
    Guid Id,
    string Number,
    string State,
    string ProductCode,
    string ProductName,
    decimal PlannedQuantity,
    decimal ActualQuantity,
    DateTimeOffset OrderDate,
    string DemandSource,
    string DemandLabel);

/// <summary>
/// ActiveCount and both quantity totals are stored values, not computed from Orders here, so
/// whoever builds the board must keep them consistent.
/// </summary>
public sealed record ProductionLineBoard(
    string ShiftCode,
    string ShiftName,
    string StartTime,
    string EndTime,
    int ActiveCount,
    decimal PlannedQuantity,
    decimal ActualQuantity,
    IReadOnlyList<ProductionLineOrder> Orders);

/// <summary>
/// Bundles every section of one manufacturing screen into a single object.
/// </summary>
public sealed record ManufacturingDashboard(
    ManufacturingKpis Kpis,
    IReadOnlyList<ProductionLineBoard> Lines,
    IReadOnlyList<MrpDemandLine> MrpSuggestions,
    IReadOnlyList<MrpMaterialLine> MaterialShortages,
    IReadOnlyList<BakeryRecipe> Recipes);

/// <summary>
/// Summary counts and open order value for the orders screen, kept separate from ManufacturingKpis.
/// </summary>
public sealed record OrdersKpis(
    int OpenCount,
    int ConfirmedCount,
    int DraftCount,
    decimal OpenValue,
    int TodayCount,
    int LineCount);
