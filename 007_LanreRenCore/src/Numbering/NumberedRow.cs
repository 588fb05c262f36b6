namespace LanreRen.Core.Numbering;

/// <summary>One numbered document as the integrity scan sees it: its type, number and counter period.</summary>
public sealed record NumberedRow(string DocType, string Number, int Period);
