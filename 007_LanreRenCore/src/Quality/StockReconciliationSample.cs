namespace LanreRen.Core.Quality;

/// <summary>
/// One product/warehouse stock sample: the quantity expected from the documents against the
/// quantity the stock ledger holds.
/// </summary>
public sealed record StockReconciliationSample(
    string ProductCode,
    string WarehouseCode,
    decimal CalculatedQty,
    decimal SystemQty);
