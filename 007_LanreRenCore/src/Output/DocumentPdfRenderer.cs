/*
 * Turns a JSON document model into the bytes of a one-section A4 PDF, using QuestPDF with a
 * right-to-left page that holds a header, a party bar, a line-item table, totals, an optional
 * legal block with a QR image, a signature row and a paged footer. Render first reads every value
 * into plain strings through Text, Money and Lines. These fall back to empty strings or "0" when a
 * property is missing or has the wrong kind, so the layout code works only with ready-made text.
 * TryDecodeDataUri turns a base64 PNG data URI into image bytes for the QR slot.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace LanreRen.Core.Output;

/// <summary>
/// DOC-0135: PDF native .NET via QuestPDF Community.
/// </summary>
public static class DocumentPdfRenderer
{
    public const string Library = "QuestPDF";
    public const string Specification = "DOC-0135";

    /// <summary>
    /// Returns the bytes of a complete PDF file. A root that is not an object yields a page with
    /// blank labels, "0" totals and the empty-table row.
    /// </summary>
    public static byte[] Render(JsonElement model)
    {
        // QuestPDF needs a license type before it generates a document; this static setting is
        // process-wide and is set again on every call.
        QuestPDF.Settings.License = LicenseType.Community;
        string company = Text(model, "Company", "Name");
        string companyTax = Text(model, "Company", "TaxId");
        string companyPhone = Text(model, "Company", "Phone");
        string companyAddress = Text(model, "Company", "Address");
        string branch = Text(model, "Branch", "Name");
        string title = Text(model, "Document", "Title");
        string number = Text(model, "Document", "Number");
        string date = Text(model, "Document", "Date");
        string state = Text(model, "Document", "State");
        string currency = Text(model, "Document", "Currency");
        string watermark = Text(model, "Document", "Watermark");
        string partyName = Text(model, "Party", "Name");
        string partyCode = Text(model, "Party", "Code");
        string partyTax = Text(model, "Party", "TaxId");
        string partyPhone = Text(model, "Party", "Phone");
        string notes = Text(model, "Footer", "Notes");
        string inWords = Text(model, "Totals", "InWords");
        // Money totals default to "0" rather than "" and drop trailing zeros, so 1250.500 prints
        // as "1250.5".
        string subtotal = Money(model, "Totals", "Subtotal");
        string discount = Money(model, "Totals", "Discount");
        string tax = Money(model, "Totals", "Tax");
        string grand = Money(model, "Totals", "Grand");
        string outstanding = Money(model, "Totals", "Outstanding");
        string legalAuthority = Text(model, "Legal", "Authority");
        string legalHeader = Text(model, "Legal", "HeaderLegal");
        string legalFooter = Text(model, "Legal", "FooterLegal");
        string legalSeller = Text(model, "Legal", "SellerTaxId");
        string legalBuyer = Text(model, "Legal", "BuyerTaxId");
        string legalUuid = Text(model, "Legal", "Uuid");
        string legalSubmission = Text(model, "Legal", "SubmissionId");
        string legalStatus = Text(model, "Legal", "Status");
        string legalProfile = Text(model, "Legal", "Profile");
        string legalPhase = Text(model, "Legal", "Phase");
        string legalQr = Text(model, "Legal", "QrImageDataUri");
        // Only the profile decides whether the legal block appears; the other legal fields may
        // still be empty and then print as blanks after their labels.
        bool hasLegal = !string.IsNullOrWhiteSpace(legalProfile);
        List<PdfLine> lines = Lines(model);

        // The whole layout is built in memory inside this callback, and GeneratePdf at the end
        // turns it into the returned bytes.
        return Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(28, Unit.Point);
                page.PageColor(Colors.White);
                page.DefaultTextStyle(x => x.FontSize(10).FontFamily("Arial"));
                // Right-to-left content mirrors horizontal order, so the first table column ("#")
                // lands at the right edge.
                page.ContentFromRightToLeft();

                page.Header().Column(col =>
                {
                    col.Item().Text("TELRINIA").FontSize(9).FontColor(Colors.Blue.Darken3);
                    // A blank title falls back to a fixed Arabic label, so the heading line is
                    // never empty.
                    col.Item().Text(string.IsNullOrWhiteSpace(title) ? "مستند" : title)
                        .FontSize(16).Bold();
                    // The separator prints even when both names are empty, giving a lone " · ".
                    col.Item().Text(company + " · " + branch).FontSize(9).FontColor(Colors.Grey.Darken2);
                    // Shown when either value is present; the other one then appears empty after
                    // its label.
                    if (!string.IsNullOrWhiteSpace(companyTax) || !string.IsNullOrWhiteSpace(companyPhone))
                    {
                        col.Item().Text("ضريبي: " + companyTax + " · هاتف: " + companyPhone)
                            .FontSize(8).FontColor(Colors.Blue.Darken2);
                    }

                    if (!string.IsNullOrWhiteSpace(companyAddress))
                    {
                        col.Item().Text(companyAddress).FontSize(8).FontColor(Colors.Grey.Darken1);
                    }

                    // Number, date, state and currency print unconditionally, so missing values
                    // leave empty gaps after their labels.
                    col.Item().Text($"رقم {number} · تاريخ {date} · حالة {state} · {currency}")
                        .FontSize(9);
                    if (!string.IsNullOrWhiteSpace(watermark))
                    {
                        col.Item().Text(watermark).FontSize(11).FontColor(Colors.Orange.Darken2);
                    }
                });

                page.Content().PaddingTop(12).Column(col =>
                {
                    // The party bar is always shown, even when every party field is empty.
                    col.Item().Background(Colors.Grey.Lighten3).Padding(8)
                        .Text($"الطرف: {partyName}  |  كود: {partyCode}  |  ضريبي: {partyTax}  |  هاتف: {partyPhone}");

                    col.Item().PaddingTop(10).Table(table =>
                    {
                        // Seven columns, which must stay in step with the seven header cells and
                        // the seven cells added per line. The first is fixed at 28 pt, and the
                        // rest share the remaining width 2:3:1:1:1:1, so the description column
                        // gets 3/9 of it.
                        table.ColumnsDefinition(columns =>
                        {
                            columns.ConstantColumn(28);
                            columns.RelativeColumn(2);
                            columns.RelativeColumn(3);
                            columns.RelativeColumn(1);
                            columns.RelativeColumn(1);
                            columns.RelativeColumn(1);
                            columns.RelativeColumn(1);
                        });

                        table.Header(header =>
                        {
                            // The local helper captures the header descriptor so each call appends
                            // one styled header cell in column order.
                            void Cell(string label)
                            {
                                header.Cell().Background(Colors.Blue.Darken3).Padding(4).Text(label)
                                    .FontColor(Colors.White).FontSize(8);
                            }
                            Cell("#");
                            Cell("كود");
                            Cell("البيان");
                            Cell("كمية");
                            Cell("سعر");
                            Cell("ضريبة");
                            Cell("قيمة");
                        });

                        // With no lines, a single cell spanning all seven columns stands in for
                        // the rows.
                        if (lines.Count == 0)
                        {
                            table.Cell().ColumnSpan(7).Padding(6).Text("لا توجد بنود.");
                        }

                        // Cells fill the table row by row, so each line must add exactly seven
                        // cells; adding a field means changing this loop, the header and the
                        // column definition together.
                        foreach (PdfLine line in lines)
                        {
                            table.Cell().Padding(3).Text(line.LineNo.ToString(CultureInfo.InvariantCulture));
                            table.Cell().Padding(3).Text(line.Code);
                            table.Cell().Padding(3).Text(line.Description);
                            table.Cell().Padding(3).Text(line.Quantity);
                            table.Cell().Padding(3).Text(line.UnitPrice);
                            table.Cell().Padding(3).Text(line.TaxAmount);
                            table.Cell().Padding(3).Text(line.Amount);
                        }
                    });

                    col.Item().PaddingTop(12).AlignLeft().Column(totals =>
                    {
                        totals.Item().Text("المجموع: " + subtotal + " " + currency);
                        totals.Item().Text("الخصم: " + discount + " " + currency);
                        totals.Item().Text("الضريبة (من العقد): " + tax + " " + currency);
                        // Only the grand total is bold; every total is followed by the currency
                        // text, which may be empty.
                        totals.Item().Text("الصافي: " + grand + " " + currency).Bold();
                        totals.Item().Text("المتبقي: " + outstanding + " " + currency);
                        if (!string.IsNullOrWhiteSpace(inWords))
                        {
                            totals.Item().Text(inWords);
                        }
                    });

                    if (!string.IsNullOrWhiteSpace(notes))
                    {
                        col.Item().PaddingTop(10).Text("ملاحظات: " + notes);
                    }

                    if (hasLegal)
                    {
                        col.Item().PaddingTop(12).Border(1).BorderColor(Colors.Blue.Darken3).Padding(8).Row(row =>
                        {
                            row.RelativeItem().Column(legalCol =>
                            {
                                legalCol.Item().Text($"{legalAuthority} · {legalProfile} · المرحلة {legalPhase}")
                                    .FontSize(9).Bold();
                                legalCol.Item().Text(legalHeader).FontSize(8);
                                legalCol.Item().Text("البائع: " + legalSeller + " · المشتري: " + legalBuyer)
                                    .FontSize(8);
                                legalCol.Item().Text($"UUID: {legalUuid} · إرسال: {legalSubmission} · {legalStatus}")
                                    .FontSize(8);
                                legalCol.Item().Text(legalFooter).FontSize(8).FontColor(Colors.Grey.Darken2);
                            });
                            // The QR image is added only when decoding yields bytes. Otherwise the
                            // relative text column takes the whole row width instead of leaving a
                            // 96 pt gap.
                            if (TryDecodeDataUri(legalQr, out byte[] qrPng))
                            {
                                row.ConstantItem(96).AlignCenter().Image(qrPng);
                            }
                        });
                    }

                    // Three equal columns each draw a top border after 18 pt of padding, making a
                    // blank signing line above its label.
                    col.Item().PaddingTop(18).Row(signs =>
                    {
                        signs.RelativeItem().AlignCenter().Column(c =>
                        {
                            c.Item().PaddingTop(18).BorderTop(1).BorderColor(Colors.Grey.Darken2);
                            c.Item().AlignCenter().Text("إعداد").FontSize(9);
                        });
                        signs.RelativeItem().AlignCenter().Column(c =>
                        {
                            c.Item().PaddingTop(18).BorderTop(1).BorderColor(Colors.Grey.Darken2);
                            c.Item().AlignCenter().Text("مراجعة").FontSize(9);
                        });
                        signs.RelativeItem().AlignCenter().Column(c =>
                        {
                            c.Item().PaddingTop(18).BorderTop(1).BorderColor(Colors.Grey.Darken2);
                            c.Item().AlignCenter().Text("اعتماد").FontSize(9);
                        });
                    });
                });

                // QuestPDF fills in the current page and total page count during layout, so a
                // three-page document ends its footers with "1 / 3", "2 / 3" and "3 / 3".
                page.Footer().AlignCenter().Text(text =>
                {
                    text.Span(company + " · " + number + " · صفحة ");
                    text.CurrentPageNumber();
                    text.Span(" / ");
                    text.TotalPages();
                });
            });
        }).GeneratePdf();
    }

    /// <summary>
    /// Looks up root.parent.child and returns "" when the root or parent is not an object or the
    /// child is missing. String values are returned unescaped, while any other kind comes back
    /// through JsonElement.ToString, so a number 15 becomes "15".
    /// </summary>
    private static string Text(JsonElement root, string parent, string child)
    {
        if (root.ValueKind != JsonValueKind.Object)
        {
            return "";
        }

        if (!root.TryGetProperty(parent, out JsonElement p) || p.ValueKind != JsonValueKind.Object)
        {
            return "";
        }

        return p.TryGetProperty(child, out JsonElement v)
            ? (v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : v.ToString())
            : "";
    }

    /// <summary>
    /// Same lookup as Text, but every miss yields "0" so totals never print blank.
    /// </summary>
    private static string Money(JsonElement root, string parent, string child)
    {
        if (root.ValueKind != JsonValueKind.Object)
        {
            return "0";
        }

        if (!root.TryGetProperty(parent, out JsonElement p) || p.ValueKind != JsonValueKind.Object)
        {
            return "0";
        }

        if (!p.TryGetProperty(child, out JsonElement v))
        {
            return "0";
        }

        // Numbers that fit a decimal are formatted with invariant culture and at most two
        // decimals: 12.345 gives "12.35" and 10.00 gives "10". Non-numeric values, or numbers too
        // large for decimal, pass through as their JSON text.
        return v.ValueKind == JsonValueKind.Number && v.TryGetDecimal(out decimal d)
            ? d.ToString("0.##", CultureInfo.InvariantCulture)
            : v.ToString();
    }

    /// <summary>
    /// Produces an empty list when the root is not an object or "Lines" is missing or not an array;
    /// otherwise the records are created in array order.
    /// </summary>
    private static List<PdfLine> Lines(JsonElement root)
    {
        List<PdfLine> result = new();
        if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("Lines", out JsonElement lines)
            || lines.ValueKind != JsonValueKind.Array)
        {
            return result;
        }

        foreach (JsonElement line in lines.EnumerateArray())
        {
            // Description falls back to Name when it is missing, non-string or blank, so
            // {"Description": "", "Name": "Bolt"} shows "Bolt".
            result.Add(new PdfLine(
                ReadInt(line, "LineNo"),
                ReadString(line, "Code"),
                string.IsNullOrWhiteSpace(ReadString(line, "Description")) ? ReadString(line, "Name") : ReadString(line, "Description"),
                MoneyCell(line, "Quantity"),
                MoneyCell(line, "UnitPrice"),
                MoneyCell(line, "TaxAmount"),
                MoneyCell(line, "Amount")));
        }

        return result;
    }

    /// <summary>
    /// Yields 0 when the property is missing, not a number or not an Int32 (3.5 or 3e10, for
    /// example). The printed row number therefore comes from the data, not from the row's position.
    /// </summary>
    private static int ReadInt(JsonElement line, string name)
        => line.TryGetProperty(name, out JsonElement element) && element.ValueKind == JsonValueKind.Number
            && element.TryGetInt32(out int value) ? value : 0;

    /// <summary>
    /// Unlike Text, only JSON strings count here, so a numeric code such as 101 reads as "".
    /// </summary>
    private static string ReadString(JsonElement line, string name)
        => line.TryGetProperty(name, out JsonElement element) && element.ValueKind == JsonValueKind.String
            ? element.GetString() ?? ""
            : "";

    /// <summary>
    /// A missing cell gives "" rather than Money's "0", leaving the table cell blank; formatting
    /// otherwise matches Money, so a Quantity of 2.000 prints "2".
    /// </summary>
    private static string MoneyCell(JsonElement line, string name)
        => !line.TryGetProperty(name, out JsonElement element) ? ""
            : element.ValueKind == JsonValueKind.Number && element.TryGetDecimal(out decimal value)
                ? value.ToString("0.##", CultureInfo.InvariantCulture)
                : element.ToString();

    /// <summary>
    /// Accepts only the PNG base64 prefix, compared without regard to case. Blank input, other
    /// media types, malformed base64 (the FormatException is caught) and an empty payload all
    /// return false with an empty array.
    /// </summary>
    private static bool TryDecodeDataUri(string dataUri, out byte[] bytes)
    {
        // The out value is set before any exit, so callers get a non-null array on every false
        // path.
        bytes = Array.Empty<byte>();
        const string prefix = "data:image/png;base64,";
        if (string.IsNullOrWhiteSpace(dataUri) || !dataUri.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        try
        {
            bytes = Convert.FromBase64String(dataUri[prefix.Length..]);
            return bytes.Length > 0;
        }
        catch (FormatException)
        {
            return false;
        }
    }

    /// <summary>
    /// Every field except LineNo is already formatted text, so the table writes the cells without
    /// further conversion.
    /// </summary>
    private sealed record PdfLine(
        int LineNo,
        string Code,
        string Description,
        string Quantity,
        string UnitPrice,
        string TaxAmount,
        string Amount);
}
