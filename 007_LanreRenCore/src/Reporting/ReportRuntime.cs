namespace LanreRen.Core.Reporting;

// ---------- realized result ----------

/// <summary>One report output cell. <c>Text</c> is what shows; <c>Amount</c> is the numeric
/// value, if any. <c>DrillKind</c>/<c>DrillId</c> optionally name the record behind the cell.</summary>
public sealed record ReportCell(string Column, string Text, decimal? Amount = null, string? DrillKind = null, string? DrillId = null);

/// <summary>
/// One output row. Each cell names its own column, and nothing here checks cells against the
/// result's Columns.
/// </summary>
public sealed record ReportRow(IReadOnlyList<ReportCell> Cells);

/// <summary>A realized report: its columns, rows, and totals.</summary>
public sealed record ReportResult(string Id, IReadOnlyList<ReportColumn> Columns, IReadOnlyList<ReportRow> Rows, IReadOnlyDictionary<string, decimal> Totals);
