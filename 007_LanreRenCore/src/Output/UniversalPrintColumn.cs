namespace LanreRen.Core.Output;

/// <summary>
/// A column of a printed child table: Key selects the cell in each row, Label is the header.
/// </summary>
public sealed record UniversalPrintColumn(string Key, string Label, bool Mono);
