namespace LanreRen.Core.Output;

/// <summary>
/// A table of a printed document (lines, payments, …). Each row maps column keys to cell text;
/// a row may lack a key, which prints as an empty cell.
/// </summary>
public sealed record UniversalPrintChildTable(
    string Label,
    IReadOnlyList<UniversalPrintColumn> Columns,
    IReadOnlyList<IReadOnlyDictionary<string, string>> Rows);
