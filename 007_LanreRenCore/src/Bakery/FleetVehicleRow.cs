namespace LanreRen.Core.Bakery;

/// <summary>Een voertuig voor de vlootweergave: identiteit, capaciteit, vanstock en actieve rit.</summary>
public sealed record FleetVehicleRow(
    Guid Id,
    string Code,
    string? PlateNumber,
    string Name,
    decimal CapacityKg,
    Guid? WarehouseId,
    int VanStockLines,
    decimal VanStockQuantity,
    Guid? ActiveRunId,
    string? ActiveRunNumber,
    string? ActiveRunState);
