/*
 * Holds a fixed, in-memory table of report definitions and looks entries up by id or by screen
 * code. Each entry is built through two small factory helpers, which set its id, screen code, name
 * key, ordered columns and filter names. The lookups scan that one static list in order and return
 * the first entry that matches ignoring case, or null when none does. Nothing writes to the list
 * after the class is initialised, so the lookups need no setup and can be called in any order.
 */
using System.Collections.Generic;
using System.Linq;

namespace LanreRen.Core.Reporting;

/// <summary>Registry of the tenant report engine.</summary>
public static class ReportCatalog
{
    /// <summary>Resolves a report type by its module route id.</summary>
    public static ReportDefinition? Get(string id) =>
        All.FirstOrDefault(r => r.Id.Equals(id, System.StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Resolves a report type by its screen code first, then by its id, both ignoring case; a
    /// blank key or no match gives null.
    /// </summary>
    public static ReportDefinition? GetByScreenOrId(string? key)
    {
        // Null, empty and whitespace-only keys all end here, which also keeps the Trim call below
        // from running on null. For example, "   " returns null without scanning the table.
        if (string.IsNullOrWhiteSpace(key))
            return null;
        // Only this method trims its key; Get compares the id exactly as given, so Get(" gl ")
        // finds nothing while GetByScreenOrId(" gl ") finds the "gl" entry.
        var k = key.Trim();
        // The whole table is scanned for a screen code before any id is tried, so a key that
        // matched one entry's screen code and another entry's id would resolve to the screen-code
        // entry. In the table as it stands, all 17 ids and all 17 screen codes are distinct and no
        // screen code equals any id ignoring case, so the order does not change any result yet.
        // Trace: "rp-tb" matches the screen code "RP-TB" and returns the trial-balance entry,
        // while "ar" matches no screen code and falls through to Get, which returns the "ar"
        // entry.
        return All.FirstOrDefault(r => r.ScreenId.Equals(k, System.StringComparison.OrdinalIgnoreCase))
            ?? Get(k);
    }

    /// <summary>
    /// Passes its arguments straight to the ReportDefinition constructor in the same order and
    /// keeps each table row short. The filter array holds plain names such as "from", "to", "asOn",
    /// "party", "state" and "account", and a report may take both a range and "asOn", as
    /// "overdue-dso" does. The column array keeps its written order.
    /// </summary>
    private static ReportDefinition Def(
        string id, string screen, string name, ReportColumn[] columns, string[] filters) =>
        new(id, screen, name, columns, filters);

    /// <summary>
    /// A column's id and key are separate values and need not match: the "invoices" columns in the
    /// AR, AP and trend reports reuse the key "rpt.col.count". Only four kind strings occur in the
    /// table: "text", "number", "money" and "date". The ageing reports use the ids "b0", "b31",
    /// "b61" and "b90" in that order, each as a money column.
    /// </summary>
    private static ReportColumn Col(string id, string key, string kind) =>
        new(id, key, kind);

    /// <summary>Every tenant report type — sales, purchases, AR, AP, stock and accounting.</summary>
    public static readonly IReadOnlyList<ReportDefinition> All = new[]
    {
        Def("sales-summary", "RP-SSUM", "rpt.salesSummary",
            new[] { Col("count", "rpt.col.count", "number"), Col("posted", "rpt.col.posted", "number"),
                Col("total", "rpt.col.total", "money"), Col("tax", "rpt.col.tax", "money") },
            new[] { "from", "to" }),
        Def("sales-invoices", "RP-SINV", "rpt.salesInvoices",
            new[] { Col("number", "rpt.col.number", "text"), Col("date", "rpt.col.date", "date"),
                Col("party", "rpt.col.party", "text"), Col("type", "rpt.col.type", "text"),
                Col("state", "rpt.col.state", "text"), Col("total", "rpt.col.total", "money"),
                Col("tax", "rpt.col.tax", "money"), Col("outstanding", "rpt.col.outstanding", "money") },
            new[] { "from", "to", "party", "state" }),
        Def("sales-register", "RP-SREG", "rpt.salesRegister",
            new[] { Col("number", "rpt.col.number", "text"), Col("date", "rpt.col.date", "date"),
                Col("party", "rpt.col.party", "text"), Col("item", "rpt.col.item", "text"),
                Col("qty", "rpt.col.qty", "number"), Col("amount", "rpt.col.amount", "money"),
                Col("tax", "rpt.col.tax", "money") },
            new[] { "from", "to", "party" }),
        Def("ar", "RP-AR", "rpt.ar",
            new[] { Col("party", "rpt.col.party", "text"), Col("invoices", "rpt.col.count", "number"),
                Col("total", "rpt.col.total", "money"), Col("outstanding", "rpt.col.outstanding", "money") },
            new[] { "asOn", "party" }),
        Def("ar-ageing", "RP-ARAGE", "rpt.arage",
            new[] { Col("party", "rpt.col.party", "text"), Col("b0", "rpt.col.b0", "money"),
                Col("b31", "rpt.col.b31", "money"), Col("b61", "rpt.col.b61", "money"),
                Col("b90", "rpt.col.b90", "money"), Col("outstanding", "rpt.col.outstanding", "money") },
            new[] { "asOn", "party" }),
        Def("trial-balance", "RP-TB", "rpt.trial",
            new[] { Col("account", "rpt.col.account", "text"), Col("debit", "rpt.col.debit", "money"),
                Col("credit", "rpt.col.credit", "money") },
            new[] { "from", "to", "account" }),
        Def("gl", "RP-GL", "rpt.gl",
            new[] { Col("date", "rpt.col.date", "date"), Col("number", "rpt.col.number", "text"),
                Col("account", "rpt.col.account", "text"), Col("memo", "rpt.col.memo", "text"),
                Col("debit", "rpt.col.debit", "money"), Col("credit", "rpt.col.credit", "money") },
            new[] { "from", "to", "account" }),

        // Purchase, stock, trend, DSO.
        Def("purchase-invoices", "RP-PREG", "rpt.purchaseInvoices",
            new[] { Col("number", "rpt.col.number", "text"), Col("date", "rpt.col.date", "date"),
                Col("party", "rpt.col.party", "text"), Col("state", "rpt.col.state", "text"),
                Col("total", "rpt.col.total", "money"), Col("tax", "rpt.col.tax", "money"),
                Col("outstanding", "rpt.col.outstanding", "money") },
            new[] { "from", "to", "party", "state" }),
        Def("ap", "RP-AP", "rpt.ap",
            new[] { Col("party", "rpt.col.party", "text"), Col("invoices", "rpt.col.count", "number"),
                Col("total", "rpt.col.total", "money"), Col("outstanding", "rpt.col.outstanding", "money") },
            new[] { "asOn", "party" }),
        Def("ap-ageing", "RP-APAGE", "rpt.apage",
            new[] { Col("party", "rpt.col.party", "text"), Col("b0", "rpt.col.b0", "money"),
                Col("b31", "rpt.col.b31", "money"), Col("b61", "rpt.col.b61", "money"),
                Col("b90", "rpt.col.b90", "money"), Col("outstanding", "rpt.col.outstanding", "money") },
            new[] { "asOn", "party" }),
        Def("stock-ledger", "ST-LED", "rpt.stockLedger",
            new[] { Col("date", "rpt.col.date", "date"), Col("item", "rpt.col.item", "text"),
                Col("qty", "rpt.col.qty", "number"), Col("reason", "rpt.col.reason", "text") },
            new[] { "from", "to" }),
        Def("sales-trend", "RP-TREND", "rpt.salesTrend",
            new[] { Col("period", "rpt.col.period", "text"), Col("invoices", "rpt.col.count", "number"),
                Col("total", "rpt.col.total", "money"), Col("tax", "rpt.col.tax", "money"),
                Col("outstanding", "rpt.col.outstanding", "money") },
            new[] { "from", "to" }),
        Def("overdue-dso", "RP-DSO", "rpt.dso",
            new[] { Col("number", "rpt.col.number", "text"), Col("date", "rpt.col.date", "date"),
                Col("due", "rpt.col.due", "date"), Col("party", "rpt.col.party", "text"),
                Col("days", "rpt.col.days", "number"), Col("outstanding", "rpt.col.outstanding", "money") },
            new[] { "from", "to", "asOn", "party" }),

        // Customer statement, P&L, balance sheet, cash flow.
        Def("customer-statement", "RP-STMT", "rpt.customerStatement",
            new[] { Col("number", "rpt.col.number", "text"), Col("date", "rpt.col.date", "date"),
                Col("party", "rpt.col.party", "text"), Col("state", "rpt.col.state", "text"),
                Col("total", "rpt.col.total", "money"), Col("outstanding", "rpt.col.outstanding", "money") },
            new[] { "from", "to", "party" }),
        Def("profit-loss", "RP-PL", "rpt.profitLoss",
            new[] { Col("section", "rpt.col.section", "text"), Col("account", "rpt.col.account", "text"),
                Col("amount", "rpt.col.amount", "money") },
            new[] { "from", "to" }),
        Def("balance-sheet", "RP-BS", "rpt.balanceSheet",
            new[] { Col("section", "rpt.col.section", "text"), Col("account", "rpt.col.account", "text"),
                Col("amount", "rpt.col.amount", "money") },
            new[] { "asOn" }),
        Def("cash-flow", "RP-CF", "rpt.cashFlow",
            new[] { Col("period", "rpt.col.period", "text"), Col("inflow", "rpt.col.inflow", "money"),
                Col("outflow", "rpt.col.outflow", "money"), Col("net", "rpt.col.net", "money") },
            new[] { "from", "to" })
    };
}
