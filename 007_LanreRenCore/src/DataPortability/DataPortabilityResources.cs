/*
 * Names the portable resources with fixed route-style strings and gives a case-insensitive check
 * that a requested name is one of them. It also declares the stock-entry row types and the generic
 * envelopes used for import requests, import results and export results. The CSV and spreadsheet
 * exporters consume the row types.
 */
namespace LanreRen.Core.DataPortability;

public static class DataPortabilityResources
{
    public const string Parties = "parties";
    public const string Products = "products";
    public const string Warehouses = "warehouses";
    public const string MeasureUnits = "measure-units";
    public const string PriceLists = "price-lists";
    public const string Invoices = "invoices";
    public const string Orders = "orders";
    public const string StockEntries = "stock-entries";

    /// <summary>
    /// Compares the name ordinally, ignoring case, against the eight constants; "Parties" and
    /// "STOCK-ENTRIES" pass, "measure_units" does not, and null fails every comparison and returns
    /// false.
    /// </summary>
    public static bool IsKnown(string resource) =>
        string.Equals(resource, Parties, StringComparison.OrdinalIgnoreCase)
        || string.Equals(resource, Products, StringComparison.OrdinalIgnoreCase)
        || string.Equals(resource, Warehouses, StringComparison.OrdinalIgnoreCase)
        || string.Equals(resource, MeasureUnits, StringComparison.OrdinalIgnoreCase)
        || string.Equals(resource, PriceLists, StringComparison.OrdinalIgnoreCase)
        || string.Equals(resource, Invoices, StringComparison.OrdinalIgnoreCase)
        || string.Equals(resource, Orders, StringComparison.OrdinalIgnoreCase)
        || string.Equals(resource, StockEntries, StringComparison.OrdinalIgnoreCase);
}

/// <summary>Stock-entry import: one row per line; header fields repeat per number.</summary>
public sealed class StockEntryPortabilityLineRow
{
    public Guid ProductId { get; set; }
    public decimal Quantity { get; set; }
}

/// <summary>
/// The defaults Kind "Receipt", State "Draft" and an empty Lines list mean an unset row exports as
/// a single lineless CSV row.
/// </summary>
public sealed class StockEntryPortabilityRow
{
    public string Number { get; set; } = string.Empty;
    public string Kind { get; set; } = "Receipt";
    public string State { get; set; } = "Draft";
    public string? ActivityCode { get; set; }
    public Guid WarehouseId { get; set; }
    public Guid? ToWarehouseId { get; set; }
    public DateTimeOffset EntryDate { get; set; }
    /// <summary>
    /// Lines is never null by default, so exporters can read Count without a null check.
    /// </summary>
    public IReadOnlyList<StockEntryPortabilityLineRow> Lines { get; set; } = Array.Empty<StockEntryPortabilityLineRow>();
}

public sealed class DataPortabilityImportRequest<TRow>
{
    public string? IdempotencyKey { get; set; }
    public IReadOnlyList<TRow> Rows { get; set; } = Array.Empty<TRow>();
}

public sealed class DataPortabilityImportResult
{
    public string Resource { get; set; } = string.Empty;
    public int Total { get; set; }
    public int Created { get; set; }
    public int SkippedExisting { get; set; }
    public string? IdempotencyKey { get; set; }
}

public sealed class DataPortabilityExportResult<TRow>
{
    public string Resource { get; set; } = string.Empty;
    public int Count { get; set; }
    public IReadOnlyList<TRow> Rows { get; set; } = Array.Empty<TRow>();
}
