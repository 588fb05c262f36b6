namespace LanreRen.Core.Output;

/// <summary>
/// One label/value line of a printed document; Mono asks for a fixed-width font (numbers, codes).
/// </summary>
public sealed record UniversalPrintField(string Label, string Value, bool Mono);
