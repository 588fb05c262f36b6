/*
 * Turns CSV export text into an Excel 2003 SpreadsheetML workbook with a single worksheet.
 * FromCsvExport reads the first line as the header and the remaining non-empty lines as data,
 * splitting each with ParseCsvLine, which undoes the quoting done by CsvPortabilityExport.Csv.
 * Build nests the rows as Table, Worksheet and Workbook elements. It serialises only the root
 * element and prefixes the XML declaration and the Excel processing instruction by hand.
 */
using System.Text;
using System.Xml.Linq;

namespace LanreRen.Core.DataPortability;

/// <summary>Excel 2003 SpreadsheetML writer.</summary>
public static class SpreadsheetMlPortabilityExport
{
    private static readonly XNamespace SpreadsheetNs = "urn:schemas-microsoft-com:office:spreadsheet";
    private static readonly XNamespace OfficeNs = "urn:schemas-microsoft-com:office:office";
    private static readonly XNamespace ExcelNs = "urn:schemas-microsoft-com:office:excel";

    public static string Parties(IReadOnlyList<PartyPortabilityRow> rows) =>
        FromCsvExport("Parties", CsvPortabilityExport.Parties(rows));

    public static string FromCsvExport(string sheetName, string csvContent)
    {
        using var reader = new StringReader(csvContent);
        var headerLine = reader.ReadLine();
        // Empty or blank CSV text still yields a valid workbook, holding one Row with no cells.
        if (string.IsNullOrWhiteSpace(headerLine))
            return Build(sheetName, Array.Empty<string>(), Array.Empty<string[]>());

        var headers = ParseCsvLine(headerLine);
        var dataRows = new List<string[]>();
        string? line;
        while ((line = reader.ReadLine()) != null)
        {
            // Blank lines, such as a trailing newline, are dropped rather than turned into empty
            // rows.
            if (line.Length == 0) continue;
            dataRows.Add(ParseCsvLine(line));
        }
        return Build(sheetName, headers, dataRows);
    }

    /// <summary>
    /// Walks the line by index. A field that opens with a quote runs to the next lone quote, and ""
    /// inside it becomes one quote. Any other field runs up to the next comma. For example,
    /// "a""b,c",x parses to the two fields a"b,c and x. A line that ends with a comma gives no
    /// final empty field, so "a," yields one cell.
    /// </summary>
    private static string[] ParseCsvLine(string line)
    {
        var result = new List<string>();
        var i = 0;
        while (i < line.Length)
        {
            if (line[i] == '"')
            {
                i++;
                var sb = new StringBuilder();
                while (i < line.Length)
                {
                    if (line[i] == '"')
                    {
                        if (i + 1 < line.Length && line[i + 1] == '"')
                        {
                            sb.Append('"');
                            i += 2;
                            continue;
                        }
                        i++;
                        break;
                    }
                    sb.Append(line[i]);
                    i++;
                }
                result.Add(sb.ToString());
                // Moves past the comma that follows a closing quote so the next field starts
                // cleanly.
                if (i < line.Length && line[i] == ',')
                    i++;
            }
            else
            {
                var idx = line.IndexOf(',', i);
                if (idx < 0)
                {
                    result.Add(line[i..]);
                    break;
                }
                result.Add(line[i..idx]);
                i = idx + 1;
            }
        }
        return result.ToArray();
    }

    private static string Build(
        string sheetName,
        IReadOnlyList<string> headers,
        IEnumerable<string[]> dataRows)
    {
        var table = new XElement(SpreadsheetNs + "Table");
        table.Add(Row(headers));
        foreach (var row in dataRows)
            table.Add(Row(row));

        var doc = new XDocument(
            new XDeclaration("1.0", "UTF-8", null),
            new XElement(SpreadsheetNs + "Workbook",
                new XAttribute(XNamespace.Xmlns + "ss", SpreadsheetNs),
                new XAttribute(XNamespace.Xmlns + "o", OfficeNs),
                new XAttribute(XNamespace.Xmlns + "x", ExcelNs),
                new XElement(SpreadsheetNs + "Worksheet",
                    new XAttribute(SpreadsheetNs + "Name", sheetName),
                    table)));

        // The XDeclaration set on the XDocument is never emitted because only Root is serialised
        // below, so the declaration is written here as text together with the mso-application
        // instruction.
        var pi = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                 "<?mso-application progid=\"Excel.Sheet\"?>";
        // DisableFormatting leaves out indentation whitespace.
        var body = doc.Root!.ToString(SaveOptions.DisableFormatting);
        var sb = new StringBuilder();
        sb.Append(pi);
        sb.Append(body);
        return sb.ToString();
    }

    /// <summary>
    /// Every cell is typed String, so numeric columns such as prices show as text in the sheet, and
    /// a null cell becomes empty.
    /// </summary>
    private static XElement Row(IEnumerable<string> cells) =>
        new(
            SpreadsheetNs + "Row",
            cells.Select(c => new XElement(
                SpreadsheetNs + "Cell",
                new XElement(SpreadsheetNs + "Data", new XAttribute(SpreadsheetNs + "Type", "String"), c ?? ""))));
}
