/*
 * Shared styling for HTML reports: font stacks, a base stylesheet and a wrapper that places report
 * body markup inside a full HTML document with that stylesheet embedded.
 */
namespace LanreRen.Core.Output;

public static class GlobalReportDesignSystem
{
    public const string PlatformName = "TelriNia";
    public const string DefaultFontStackAr = "Tajawal, 'Segoe UI', Arial, sans-serif";
    public const string DefaultFontStackEn = "'Segoe UI', Roboto, Arial, sans-serif";
    public const string MonoFontStack = "Consolas, 'Courier New', monospace";

    /// <summary>
    /// The font stacks inside this stylesheet are written out literally, so changing the font
    /// constants above does not change the CSS. Numeric ledger cells are forced left-to-right and
    /// left-aligned even in right-to-left pages. In print, the page footer is fixed to the bottom
    /// of each page.
    /// </summary>
    public const string BaseCss = """
:root { --erp-ink: #111827; --erp-muted: #6b7280; --erp-border: #d1d5db; --erp-head: #f3f4f6; }
body { font-family: Tajawal, 'Segoe UI', Arial, sans-serif; color: var(--erp-ink); margin: 0; }
body.ltr { direction: ltr; font-family: 'Segoe UI', Roboto, Arial, sans-serif; }
.erp-report { padding: 20px 24px 32px; }
.erp-report-head { text-align: center; margin-bottom: 16px; }
.erp-report-head .company { font-size: 20px; font-weight: 700; }
.erp-report-head .branch { font-size: 13px; color: var(--erp-muted); }
.erp-report-head .title { font-size: 17px; font-weight: 700; margin-top: 8px; }
.erp-report-head .meta { font-size: 11px; color: var(--erp-muted); margin-top: 4px; }
table.ledger { width: 100%; border-collapse: collapse; font-size: 11.5px; }
table.ledger th, table.ledger td { border: 1px solid var(--erp-border); padding: 5px 7px; text-align: right; }
body.ltr table.ledger th, body.ltr table.ledger td { text-align: left; }
table.ledger th { background: var(--erp-head); font-weight: 600; }
table.ledger td.num, table.ledger th.num { font-family: Consolas, monospace; direction: ltr; text-align: left; }
table.ledger tr.totals td { font-weight: 700; background: #fafafa; }
.page-foot { margin-top: 14px; font-size: 10px; color: var(--erp-muted); text-align: center; }
@media print {
  .erp-report { padding: 12px; }
  .page-foot { position: fixed; bottom: 8px; left: 12px; right: 12px; }
}
""";

    /// <summary>
    /// Only "rtl" gives lang "ar". Any other value gives lang "en", but only "ltr" adds the ltr
    /// body class. So a value such as "auto" keeps the right-to-left fonts and right-aligned ledger
    /// cells. innerBody is inserted as-is into the erp-report div.
    /// </summary>
    public static string WrapReportHtml(string innerBody, string direction = "rtl") =>
        $"<!DOCTYPE html><html dir=\"{direction}\" lang=\"{(direction == "rtl" ? "ar" : "en")}\"><head><meta charset=\"utf-8\"/><style>{BaseCss}</style></head><body class=\"{(direction == "ltr" ? "ltr" : "")}\"><div class=\"erp-report\">{innerBody}</div></body></html>";
}
