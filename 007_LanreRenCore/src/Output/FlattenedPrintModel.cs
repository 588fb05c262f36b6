namespace LanreRen.Core.Output;

/// <summary>
/// Any document reduced to a header (title, subtitle), its scalar fields and its child tables, so
/// one universal layout can print it.
/// </summary>
public sealed record FlattenedPrintModel(
    string Title,
    string Subtitle,
    string DocumentType,
    IReadOnlyList<UniversalPrintField> Fields,
    IReadOnlyList<UniversalPrintChildTable> Tables);
