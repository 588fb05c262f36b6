namespace LanreRen.Host.Endpoints;

/// <summary>
/// A stock entry with all its lines; a null member keeps the stored value, except ToWarehouseId and Lines, which are replaced.
/// </summary>
public sealed record StockEntryWriteRequest(string? Kind, Guid? WarehouseId, Guid? ToWarehouseId, string? Memo, DateTimeOffset? EntryDate, List<StockEntryLineRequest>? Lines);
