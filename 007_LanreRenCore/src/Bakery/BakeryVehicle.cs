namespace LanreRen.Core.Bakery;

/// <summary>
/// Delivery van; WarehouseId is the van-stock warehouse that travels with it.
/// </summary>
public sealed class BakeryVehicle
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? PlateNumber { get; set; }
    public decimal CapacityKg { get; set; }
    public Guid? WarehouseId { get; set; }
    public bool IsActive { get; set; } = true;
}
