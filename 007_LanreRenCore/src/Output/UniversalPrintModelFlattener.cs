/*
 * Turns a JSON print payload into a FlattenedPrintModel made of labelled scalar fields and child
 * tables. Flatten reads layout-shaped roots by fixed property names: Document, section objects and
 * table arrays. FlattenBusinessPayload instead sorts any payload by the shape of each value. Both
 * entry points share the same helpers: ArrayToTable builds tables, AppendObjectFields adds
 * section-prefixed fields, FormatScalar renders values and LabelFor maps keys to Arabic labels.
 * The static sets are only ever read, so the class holds no state that changes between calls.
 */
using System.Globalization;
using System.Text.Json;

namespace LanreRen.Core.Output;

public static class UniversalPrintModelFlattener
{
    /// <summary>
    /// Flatten drops these root properties before any other check, matching names
    /// case-insensitively.
    /// </summary>
    private static readonly HashSet<string> SkipRootKeys = new(
        ["Company", "Branch", "Print", "LogoDataUri"], StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// In Flatten, only arrays under these names become tables. Any other root array is dropped,
    /// because it is neither a section nor a scalar.
    /// </summary>
    private static readonly HashSet<string> TableArrayKeys = new(
        ["Lines", "Items", "Rows", "Entries", "Payments", "Taxes", "Allocations", "Skills", "Children"],
        StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Root objects with these names become fields prefixed by the section name. Any other root
    /// object is dropped.
    /// </summary>
    private static readonly HashSet<string> ObjectSectionKeys = new(
        ["Document", "Party", "Totals", "Footer", "Certificate", "Patient", "Vehicle", "Legal", "Report"],
        StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Fields and columns whose exact key is in this set get true as their boolean flag. Keys such
    /// as UnitPrice or LineAmount are not in the set and get false.
    /// </summary>
    private static readonly HashSet<string> MonoKeys = new(
        ["Quantity", "Qty", "Rate", "Price", "Amount", "Total", "Subtotal", "Tax", "Discount", "LineNo",
         "Outstanding", "Grand", "CreditLimit", "Cost", "SalePrice", "StockQty", "Number"],
        StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// If the root is not an object, the result has no fields or tables, and its title is
    /// documentType or "generic.record".
    /// </summary>
    public static FlattenedPrintModel Flatten(JsonElement root, string? documentType = null)
    {
        var fields = new List<UniversalPrintField>();
        var tables = new List<UniversalPrintChildTable>();
        var title = documentType ?? "generic.record";
        var subtitle = "";

        if (root.ValueKind == JsonValueKind.Object)
        {
            if (root.TryGetProperty("Document", out var doc) && doc.ValueKind == JsonValueKind.Object)
            {
                // An empty or missing Title keeps the fallback title rather than blanking it.
                title = ReadString(doc, "Title") is { Length: > 0 } t ? t : title;
                subtitle = ReadString(doc, "Subtitle");
                // Subtitle falls back to Number, and is "" when both are missing or blank.
                if (string.IsNullOrWhiteSpace(subtitle))
                {
                    subtitle = ReadString(doc, "Number");
                }

                // The title variants are skipped because they already feed the title. The
                // remaining Document scalars become fields prefixed with the Document label.
                AppendObjectFields(fields, doc, "Document", ["Title", "TitleEn", "TitleAr", "TitleArShort"]);
            }

            // The Document object handled above is matched again here as a section and is not
            // appended a second time.
            foreach (var prop in root.EnumerateObject())
            {
                if (SkipRootKeys.Contains(prop.Name))
                {
                    continue;
                }

                // A table key whose value is not an array falls through to the later checks. For
                // example, "Lines": "x" ends up as a plain scalar field.
                if (TableArrayKeys.Contains(prop.Name) && prop.Value.ValueKind == JsonValueKind.Array)
                {
                    var table = ArrayToTable(prop.Name, prop.Value);
                    if (table is not null)
                    {
                        tables.Add(table);
                    }

                    continue;
                }

                if (ObjectSectionKeys.Contains(prop.Name) && prop.Value.ValueKind == JsonValueKind.Object)
                {
                    // This comparison is case-sensitive, as is TryGetProperty above. A root key
                    // "document" was not read above, so it is added here as an ordinary section,
                    // and the title stays at its fallback.
                    if (prop.Name != "Document")
                    {
                        AppendObjectFields(fields, prop.Value, prop.Name);
                    }

                    continue;
                }

                // Root scalars become fields without a section prefix. Null values are dropped.
                if (prop.Value.ValueKind is JsonValueKind.String or JsonValueKind.Number or JsonValueKind.True or JsonValueKind.False)
                {
                    fields.Add(ScalarField(prop.Name, prop.Value));
                }
            }
        }

        // When no documentType is passed, the resolved title is also used as the type.
        return new FlattenedPrintModel(title, subtitle, documentType ?? title, fields, tables);
    }

    /// <summary>Converts a structured business payload object into the universal print model.</summary>
    public static FlattenedPrintModel FlattenBusinessPayload(
        string docType,
        string number,
        string state,
        JsonElement payload)
    {
        // These three header fields come first and are present even when the payload is not an
        // object.
        var fields = new List<UniversalPrintField>
        {
            new("نوع المستند", docType, false),
            new("الرقم", number, false),
            new("الحالة", state, false),
        };
        var tables = new List<UniversalPrintChildTable>();

        if (payload.ValueKind == JsonValueKind.Object)
        {
            foreach (var prop in payload.EnumerateObject())
            {
                // An array becomes a table only when its first element is an object. Later
                // non-object items are skipped inside ArrayToTable.
                if (prop.Value.ValueKind == JsonValueKind.Array
                    && prop.Value.GetArrayLength() > 0
                    && prop.Value[0].ValueKind == JsonValueKind.Object)
                {
                    var table = ArrayToTable(prop.Name, prop.Value);
                    if (table is not null)
                    {
                        tables.Add(table);
                    }

                    continue;
                }

                // Only the direct scalars of a nested object are kept, so anything nested more
                // deeply is lost.
                if (prop.Value.ValueKind == JsonValueKind.Object)
                {
                    AppendObjectFields(fields, prop.Value, prop.Name);
                    continue;
                }

                // Scalar arrays are joined into one field, so [1, 2.50] gives "1, 2.50". A null
                // item contributes an empty entry. Empty arrays reach IsScalar, fail it and are
                // dropped.
                if (prop.Value.ValueKind == JsonValueKind.Array && prop.Value.GetArrayLength() > 0 && prop.Value[0].ValueKind != JsonValueKind.Object)
                {
                    fields.Add(new UniversalPrintField(
                        LabelFor(prop.Name),
                        string.Join(", ", prop.Value.EnumerateArray().Select(FormatScalar)),
                        false));
                    continue;
                }

                if (IsScalar(prop.Value))
                {
                    fields.Add(ScalarField(prop.Name, prop.Value));
                }
            }
        }

        // The number serves as the title, with docType used when the number is blank.
        return new FlattenedPrintModel(
            string.IsNullOrWhiteSpace(number) ? docType : number,
            docType,
            docType,
            fields,
            tables);
    }

    /// <summary>
    /// Columns follow the order in which keys are first seen across all rows. A row can lack some
    /// columns, because blank values are never stored.
    /// </summary>
    private static UniversalPrintChildTable? ArrayToTable(string name, JsonElement array)
    {
        if (array.ValueKind != JsonValueKind.Array || array.GetArrayLength() == 0)
        {
            return null;
        }

        var rows = new List<IReadOnlyDictionary<string, string>>();
        var columnOrder = new List<string>();

        foreach (var item in array.EnumerateArray())
        {
            if (item.ValueKind != JsonValueKind.Object)
            {
                continue;
            }

            var row = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var prop in item.EnumerateObject())
            {
                // Nested objects and arrays inside a row are left out of the table.
                if (prop.Value.ValueKind is JsonValueKind.Object or JsonValueKind.Array)
                {
                    continue;
                }

                var text = FormatScalar(prop.Value);
                // Blank text is skipped so that it neither fills a cell nor creates a column.
                if (string.IsNullOrWhiteSpace(text))
                {
                    continue;
                }

                row[prop.Name] = text;
                // Keys are deduplicated case-insensitively. With "Qty" and then "qty", both share
                // one column named "Qty", and in a row holding both, the later value overwrites
                // the earlier one.
                if (!columnOrder.Contains(prop.Name, StringComparer.OrdinalIgnoreCase))
                {
                    columnOrder.Add(prop.Name);
                }
            }

            if (row.Count > 0)
            {
                rows.Add(row);
            }
        }

        // Returns null when no item contributed a non-blank scalar, so the caller adds no empty
        // table.
        if (columnOrder.Count == 0 || rows.Count == 0)
        {
            return null;
        }

        // Each column keeps the raw key to look up row cells, while LabelFor supplies its display
        // label.
        var columns = columnOrder.Select(key => new UniversalPrintColumn(
            key,
            LabelFor(key),
            MonoKeys.Contains(key))).ToList();

        return new UniversalPrintChildTable(LabelFor(name), columns, rows);
    }

    /// <summary>
    /// Adds one field per non-blank scalar of obj, skipping names in skipKeys case-insensitively.
    /// </summary>
    private static void AppendObjectFields(
        List<UniversalPrintField> fields,
        JsonElement obj,
        string section,
        IReadOnlyList<string>? skipKeys = null)
    {
        var skip = skipKeys is null
            ? new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            : new HashSet<string>(skipKeys, StringComparer.OrdinalIgnoreCase);

        foreach (var prop in obj.EnumerateObject())
        {
            if (skip.Contains(prop.Name))
            {
                continue;
            }

            // This is a substring match, so a name like "CompanyLogoUrl" is dropped as well.
            if (prop.Name.Contains("Logo", StringComparison.OrdinalIgnoreCase)
                || prop.Name.Contains("DataUri", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            if (!IsScalar(prop.Value))
            {
                continue;
            }

            var text = FormatScalar(prop.Value);
            if (string.IsNullOrWhiteSpace(text))
            {
                continue;
            }

            // The label joins the section label and the key label. Totals.Grand gives the Totals
            // label, then " · ", then the Grand label.
            fields.Add(new UniversalPrintField(
                $"{LabelFor(section)} · {LabelFor(prop.Name)}",
                text,
                MonoKeys.Contains(prop.Name)));
        }
    }

    /// <summary>
    /// Unlike AppendObjectFields, this keeps blank text, so an empty root string still yields a
    /// field.
    /// </summary>
    private static UniversalPrintField ScalarField(string name, JsonElement value) =>
        new(LabelFor(name), FormatScalar(value), MonoKeys.Contains(name));

    private static bool IsScalar(JsonElement value) =>
        value.ValueKind is JsonValueKind.String or JsonValueKind.Number or JsonValueKind.True or JsonValueKind.False;

    /// <summary>
    /// Numbers that fit a decimal are printed in invariant culture, keeping their scale, so 2.50
    /// stays "2.50". Numbers outside decimal range, such as 1e400, keep their raw JSON text. Null
    /// becomes "".
    /// </summary>
    private static string FormatScalar(JsonElement value) =>
        value.ValueKind switch
        {
            JsonValueKind.String => value.GetString() ?? "",
            JsonValueKind.Number when value.TryGetDecimal(out var dec) => dec.ToString(CultureInfo.InvariantCulture),
            JsonValueKind.Number => value.GetRawText(),
            JsonValueKind.True => "نعم",
            JsonValueKind.False => "لا",
            _ => "",
        };

    /// <summary>
    /// Returns "" when obj is not an object, or when the property is missing or not a string.
    /// </summary>
    private static string ReadString(JsonElement obj, string name)
    {
        if (obj.ValueKind == JsonValueKind.Object && obj.TryGetProperty(name, out var p) && p.ValueKind == JsonValueKind.String)
        {
            return p.GetString() ?? "";
        }

        return "";
    }

    /// <summary>
    /// Matching is exact and case-sensitive, so "totals" or any unlisted key is returned unchanged
    /// as its own label.
    /// </summary>
    private static string LabelFor(string key) =>
        key switch
        {
            "Document" => "المستند",
            "Party" => "الطرف",
            "Totals" => "الإجماليات",
            "Footer" => "ملاحظات",
            "Lines" => "البنود",
            "Items" => "الأصناف",
            "Number" => "الرقم",
            "Date" => "التاريخ",
            "DateTime" => "التاريخ والوقت",
            "State" => "الحالة",
            "Name" => "الاسم",
            "Code" => "الكود",
            "Currency" => "العملة",
            "Notes" => "ملاحظات",
            "Subtotal" => "قبل الضريبة",
            "Tax" => "الضريبة",
            "Grand" => "الإجمالي",
            "Outstanding" => "المتبقي",
            "Quantity" => "الكمية",
            "Description" => "الوصف",
            "UnitPrice" => "سعر الوحدة",
            "LineAmount" => "المبلغ",
            _ => key,
        };
}
