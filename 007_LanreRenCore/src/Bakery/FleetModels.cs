/*
 * Immutable records carry delivery-run data: one row per run, a dashboard joining run counts,
 * optional warehouse ids and vehicle and run lists, and products grouped by kind.
 */
namespace LanreRen.Core.Bakery;

public sealed record FleetRunRow(
    Guid Id,
    string Number,
    string State,
    DateTimeOffset DispatchDate,
    string DeliverySlot,
    Guid? VehicleId,
    string VehicleCode,
    string RouteName,
    int LineCount,
    decimal LoadedQuantity,
    decimal DeliveredQuantity,
    decimal ReturnedQuantity,
    bool LoadVerified,
    DateTimeOffset? LoadVerifiedAt);

public sealed record FleetDashboard(
    int OpenRuns,
    int LoadingRuns,
    int DispatchedRuns,
    Guid? MainWarehouseId,
    Guid? RawWarehouseId,
    Guid? FinishedWarehouseId,
    Guid? ShowroomWarehouseId,
    IReadOnlyList<FleetVehicleRow> Vehicles,
    IReadOnlyList<FleetRunRow> Runs);

/// <summary>
/// Count is a separate field, so nothing here forces it to equal Products.Count.
/// </summary>
public sealed record ProductKindGroup(
    string Kind,
    int Count,
    IReadOnlyList<ProductSummary> Products);
