/*
 * Routes order lines to kitchen stations by item group and renders kitchen slips. Group names are
 * normalized, folded into short station codes, and used to bucket lines per department. Each
 * bucket can be printed as a plain-text slip or as a right-to-left HTML slip sized for 80mm paper.
 * EnsureHasLines reports a validation failure when there are no lines, and PosKitchenPrintJob
 * carries one station's printer, title and slip bodies together.
 */
using System.Net;
using System.Text;
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Pos;

/// <summary>Routing rules for kitchen display stations (KDS).</summary>
public static class PosKitchenRouting
{
    public const string DefaultGroup = "عام";

    /// <summary>
    /// Null, empty or whitespace-only groups fall back to DefaultGroup; other names are trimmed but
    /// keep their case, so callers that group by this value must compare case-insensitively.
    /// </summary>
    public static string NormalizeGroup(string? itemGroup) =>
        string.IsNullOrWhiteSpace(itemGroup) ? DefaultGroup : itemGroup.Trim();

    /// <summary>Canonical station code derived from department/group name.</summary>
    public static string StationCodeFor(string? itemGroup)
    {
        var raw = NormalizeGroup(itemGroup);
        // Keeps only letters, digits, '-' and '_', then caps the result at 24 characters; e.g. "
        // Hot Grill! " becomes "HotGrill". char.IsLetterOrDigit also accepts non-Latin letters, so
        // Arabic names keep their letters.
        var folded = new string(raw.Where(ch => char.IsLetterOrDigit(ch) || ch is '-' or '_').Take(24).ToArray());
        // If nothing survives the filter, e.g. "!!!", the code is "GEN"; otherwise "HotGrill"
        // becomes "HOTGRILL".
        return string.IsNullOrWhiteSpace(folded) ? "GEN" : folded.ToUpperInvariant();
    }

    /// <summary>
    /// Keys use the normalized name with OrdinalIgnoreCase, so "Grill" and "grill " land in one
    /// group whose key is the first spelling seen. Groups are sorted by key and materialized into
    /// an array, so the result can be enumerated more than once.
    /// </summary>
    public static IReadOnlyList<IGrouping<string, PosKitchenLine>> GroupByDepartment(
        IEnumerable<PosKitchenLine> lines) =>
        lines.GroupBy(l => NormalizeGroup(l.ItemGroup), StringComparer.OrdinalIgnoreCase)
             .OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase)
             .ToArray();

    /// <summary>
    /// Gives a VALIDATION failure only for an empty collection; any non-empty collection passes.
    /// </summary>
    public static Result EnsureHasLines(IReadOnlyCollection<PosKitchenLine> lines) =>
        lines.Count == 0
            ? Result.Fail("VALIDATION", "لا توجد أصناف لإرسالها للمطبخ.")
            : Result.Ok();

    public static string BuildSlipText(
        string orderNumber,
        string stationName,
        string itemGroup,
        string? tableName,
        string? orderType,
        DateTimeOffset at,
        IEnumerable<PosKitchenLine> lines)
    {
        var sb = new StringBuilder();
        sb.AppendLine("================================");
        sb.AppendLine($"  {stationName}");
        sb.AppendLine($"  قسم: {itemGroup}");
        sb.AppendLine("================================");
        sb.AppendLine($"طلب: {orderNumber}");
        if (!string.IsNullOrWhiteSpace(tableName))
            sb.AppendLine($"طاولة: {tableName}");
        if (!string.IsNullOrWhiteSpace(orderType))
            sb.AppendLine($"نوع: {orderType}");
        // The timestamp is converted to the machine's local time zone before formatting rather
        // than printed at its own offset.
        sb.AppendLine($"وقت: {at.ToLocalTime():yyyy-MM-dd HH:mm}");
        sb.AppendLine("--------------------------------");
        foreach (var line in lines)
        {
            // The "0.##" format drops trailing zeros: 2 prints "2", 1.5 prints "1.5", and 0.333
            // rounds to "0.33".
            sb.AppendLine($"{line.Quantity:0.##} x {line.Description}");
            if (!string.IsNullOrWhiteSpace(line.Notes))
                sb.AppendLine($"   ملاحظة: {line.Notes}");
        }
        sb.AppendLine("================================");
        sb.AppendLine("إرسال مطبخ — TelriNia POS");
        return sb.ToString();
    }

    public static string BuildSlipHtml(
        string orderNumber,
        string stationName,
        string itemGroup,
        string? tableName,
        string? orderType,
        DateTimeOffset at,
        IEnumerable<PosKitchenLine> lines)
    {
        var rows = new StringBuilder();
        foreach (var line in lines)
        {
            // Every caller-supplied string goes through Enc before it enters the markup; only the
            // quantity and the slip time, which are formatted here, are appended unencoded.
            rows.Append("<tr><td class=\"qty\">").Append(line.Quantity.ToString("0.##")).Append("</td><td>")
                .Append(Enc(line.Description));
            if (!string.IsNullOrWhiteSpace(line.Notes))
                rows.Append("<div class=\"note\">").Append(Enc(line.Notes)).Append("</div>");
            rows.Append("</td></tr>");
        }

        // Missing table or order type becomes an empty string, so the meta block leaves that line
        // out instead of showing an empty label.
        var tablePart = string.IsNullOrWhiteSpace(tableName) ? "" : "<br/>طاولة: " + Enc(tableName);
        var typePart = string.IsNullOrWhiteSpace(orderType) ? "" : "<br/>" + Enc(orderType);
        var slipTime = at.ToLocalTime().ToString("yyyy-MM-dd HH:mm");

        var sb = new StringBuilder();
        sb.Append("<!doctype html><html dir=\"rtl\" lang=\"ar\"><head><meta charset=\"utf-8\"/><title>")
          .Append(Enc(stationName)).Append("</title><style>")
          .Append("@page{size:80mm auto;margin:4mm}")
          .Append("body{font-family:Tahoma,'Segoe UI',Arial,sans-serif;font-size:13px;color:#111;margin:0}")
          .Append("h1{font-size:16px;margin:0 0 4px;text-align:center}")
          .Append(".meta{text-align:center;color:#333;margin-bottom:8px;font-size:12px}")
          .Append("table{width:100%;border-collapse:collapse}")
          .Append("td{padding:4px 0;border-bottom:1px dashed #999;vertical-align:top}")
          .Append(".qty{width:36px;font-weight:700}.note{font-size:11px;color:#444;margin-top:2px}")
          .Append(".foot{margin-top:10px;text-align:center;font-size:11px}")
          .Append("</style></head><body>")
          .Append("<h1>").Append(Enc(stationName)).Append("</h1>")
          .Append("<div class=\"meta\">قسم: ").Append(Enc(itemGroup))
          .Append("<br/>طلب ").Append(Enc(orderNumber)).Append(tablePart).Append(typePart)
          .Append("<br/>").Append(slipTime).Append("</div>")
          .Append("<table>").Append(rows).Append("</table>")
          .Append("<div class=\"foot\">إرسال مطبخ — TelriNia POS</div>")
          .Append("</body></html>");
        return sb.ToString();
    }

    /// <summary>
    /// Null is turned into an empty string before HtmlEncode, which escapes characters such as
    /// &lt;, &gt;, &amp; and quotes.
    /// </summary>
    internal static string Enc(string? value) => WebUtility.HtmlEncode(value ?? string.Empty);
}

/// <summary>
/// As a positional record, two jobs are equal only when all nine values match.
/// </summary>
public sealed record PosKitchenPrintJob(
    Guid TicketId,
    Guid StationId,
    string StationCode,
    string StationName,
    string ItemGroup,
    string PrinterName,
    string Title,
    string BodyText,
    string Html);
