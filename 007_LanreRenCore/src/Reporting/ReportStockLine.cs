/*
 * Positional record for one stock quantity per product and warehouse, with reason and time, and a
 * SourceId that may be null.
 */
namespace LanreRen.Core.Reporting;

public sealed record ReportStockLine(
    Guid ProductId,
    string ProductName,
    Guid WarehouseId,
    decimal Quantity,
    string Reason,
    DateTimeOffset OccurredAt,
    Guid? SourceId);
