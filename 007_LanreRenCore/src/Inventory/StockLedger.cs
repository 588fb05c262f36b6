namespace LanreRen.Core.Inventory;

public sealed class Warehouse
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Role of the store, e.g. Main, Raw, Finished, Showroom or Van; null when not set.
    /// </summary>
    public string? WarehouseKind { get; set; }
    /// <summary>
    /// The vehicle whose van stock this warehouse holds.
    /// </summary>
    public Guid? LinkedVehicleId { get; set; }
}

/// <summary>
/// Quantity is signed: positive adds stock to the warehouse and negative removes it. A balance is
/// the sum of rows.
/// </summary>
public sealed class StockLedgerEntry
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid ProductId { get; set; }
    public Guid WarehouseId { get; set; }
    public decimal Quantity { get; set; }
    public string Reason { get; set; } = string.Empty;
    /// <summary>
    /// The StockEntry id that produced this row.
    /// </summary>
    public Guid? SourceId { get; set; }
    public DateTimeOffset OccurredAt { get; set; }
    /// <summary>
    /// Lot of the row; rows without a batch code or expiry form their own batch balance.
    /// </summary>
    public string? BatchCode { get; set; }
    public DateTimeOffset? ProductionDate { get; set; }
    public DateTimeOffset? ExpiryDate { get; set; }
}
