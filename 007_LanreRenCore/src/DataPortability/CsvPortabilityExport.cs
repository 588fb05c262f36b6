/*
 * Turns lists of portability rows into CSV text, one method per resource. Each method writes a
 * fixed header line, then one line per row with the fields in header order. Text goes through Csv
 * for quoting. Numbers use the invariant culture, dates use the round-trip "O" format, booleans
 * are written as 1 or 0, and Guids use their default text form. SpreadsheetMlPortabilityExport
 * re-parses the Parties output, so its quoting must stay in step with that parser.
 */
using System.Globalization;
using System.Text;

namespace LanreRen.Core.DataPortability;

public static class CsvPortabilityExport
{
    public static string Parties(IReadOnlyList<PartyPortabilityRow> rows)
    {
        var sb = new StringBuilder();
        // Header names and field order below must stay aligned; the importer side and the
        // spreadsheet sheet both read columns by this position.
        sb.AppendLine("code,name,localName,isCustomer,isSupplier,currency,status,phone,email");
        foreach (var r in rows)
            sb.AppendLine(string.Join(",",
                Csv(r.Code), Csv(r.Name), Csv(r.LocalName),
                r.IsCustomer ? "1" : "0", r.IsSupplier ? "1" : "0",
                Csv(r.Currency), Csv(r.Status), Csv(r.Phone), Csv(r.Email)));
        return sb.ToString();
    }

    public static string Products(IReadOnlyList<ProductPortabilityRow> rows)
    {
        var sb = new StringBuilder();
        sb.AppendLine("code,name,localName,type,unitOfMeasure,salePrice,cost,status");
        foreach (var r in rows)
            sb.AppendLine(string.Join(",",
                Csv(r.Code), Csv(r.Name), Csv(r.LocalName), Csv(r.Type), Csv(r.UnitOfMeasure),
                r.SalePrice.ToString(CultureInfo.InvariantCulture),
                r.Cost.ToString(CultureInfo.InvariantCulture),
                Csv(r.Status)));
        return sb.ToString();
    }

    public static string Warehouses(IReadOnlyList<WarehousePortabilityRow> rows)
    {
        var sb = new StringBuilder();
        sb.AppendLine("code,name,warehouseKind");
        foreach (var r in rows)
            sb.AppendLine(string.Join(",", Csv(r.Code), Csv(r.Name), Csv(r.WarehouseKind)));
        return sb.ToString();
    }

    public static string MeasureUnits(IReadOnlyList<MeasureUnitPortabilityRow> rows)
    {
        var sb = new StringBuilder();
        sb.AppendLine("code,name,symbol,status,sortOrder");
        foreach (var r in rows)
            sb.AppendLine(string.Join(",",
                Csv(r.Code), Csv(r.Name), Csv(r.Symbol), Csv(r.Status),
                r.SortOrder.ToString(CultureInfo.InvariantCulture)));
        return sb.ToString();
    }

    public static string PriceLists(IReadOnlyList<PriceListPortabilityRow> rows)
    {
        var sb = new StringBuilder();
        sb.AppendLine("code,name,currency,kind,isDefault,status");
        foreach (var r in rows)
            sb.AppendLine(string.Join(",",
                Csv(r.Code), Csv(r.Name), Csv(r.Currency), Csv(r.Kind),
                r.IsDefault ? "1" : "0", Csv(r.Status)));
        return sb.ToString();
    }

    public static string Invoices(IReadOnlyList<InvoicePortabilityRow> rows)
    {
        var sb = new StringBuilder();
        sb.AppendLine("number,direction,state,activityCode,currency,exchangeRate,total,outstandingAmount,invoiceDate,partyId");
        foreach (var r in rows)
            sb.AppendLine(string.Join(",",
                Csv(r.Number), Csv(r.Direction), Csv(r.State), Csv(r.ActivityCode),
                Csv(r.Currency),
                r.ExchangeRate.ToString(CultureInfo.InvariantCulture),
                r.Total.ToString(CultureInfo.InvariantCulture),
                r.OutstandingAmount.ToString(CultureInfo.InvariantCulture),
                r.InvoiceDate.ToString("O", CultureInfo.InvariantCulture),
                r.PartyId.ToString()));
        return sb.ToString();
    }

    public static string Orders(IReadOnlyList<OrderPortabilityRow> rows)
    {
        var sb = new StringBuilder();
        sb.AppendLine("number,direction,state,activityCode,currency,total,orderDate,partyId");
        foreach (var r in rows)
            sb.AppendLine(string.Join(",",
                Csv(r.Number), Csv(r.Direction), Csv(r.State), Csv(r.ActivityCode),
                Csv(r.Currency),
                r.Total.ToString(CultureInfo.InvariantCulture),
                r.OrderDate.ToString("O", CultureInfo.InvariantCulture),
                r.PartyId.ToString()));
        return sb.ToString();
    }

    public static string StockEntries(IReadOnlyList<StockEntryPortabilityRow> rows)
    {
        var sb = new StringBuilder();
        sb.AppendLine("number,kind,state,activityCode,warehouseId,toWarehouseId,entryDate,productId,quantity");
        foreach (var r in rows)
        {
            // A stock entry with no lines still gets one row, with empty productId and quantity
            // fields, so its header data is not lost.
            if (r.Lines.Count == 0)
            {
                sb.AppendLine(string.Join(",",
                    Csv(r.Number), Csv(r.Kind), Csv(r.State), Csv(r.ActivityCode),
                    r.WarehouseId.ToString(), r.ToWarehouseId?.ToString() ?? "",
                    r.EntryDate.ToString("O", CultureInfo.InvariantCulture), "", ""));
                continue;
            }
            // One row is written per line, and the entry's header fields repeat on each row; for
            // example, an entry with three lines gives three rows sharing the same number.
            foreach (var line in r.Lines)
                sb.AppendLine(string.Join(",",
                    Csv(r.Number), Csv(r.Kind), Csv(r.State), Csv(r.ActivityCode),
                    r.WarehouseId.ToString(), r.ToWarehouseId?.ToString() ?? "",
                    r.EntryDate.ToString("O", CultureInfo.InvariantCulture),
                    line.ProductId.ToString(), line.Quantity.ToString(CultureInfo.InvariantCulture)));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Quotes a field only when it contains a double quote, comma or newline, and doubles the
    /// quotes inside it; a"b,c becomes "a""b,c", while plain text is written unchanged.
    /// </summary>
    private static string Csv(string value)
    {
        // A null value becomes an empty field, which matters for nullable members such as
        // ActivityCode.
        var s = value ?? string.Empty;
        if (s.Contains('"') || s.Contains(',') || s.Contains('\n'))
            return "\"" + s.Replace("\"", "\"\"", StringComparison.Ordinal) + "\"";
        return s;
    }
}
