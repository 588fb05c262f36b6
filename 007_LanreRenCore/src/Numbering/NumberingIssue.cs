namespace LanreRen.Core.Numbering;

/// <summary>
/// One finding of the numbering scan. Code is a <see cref="NumberingIssueCodes"/> value, Severity a
/// <see cref="NumberingSeverity"/> value; Reference is the number or period concerned (empty when
/// the finding covers several rows) and Count how many rows or numbers it concerns.
/// </summary>
public sealed record NumberingIssue(
    string Code,
    string Severity,
    string DocType,
    string Reference,
    int Count,
    string Message);
