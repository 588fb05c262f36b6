namespace LanreRen.Core.Workspace;

/// <summary>
/// Payload is free-form per Kind and may be omitted; the record's equality compares the dictionary by reference, not
/// contents.
/// </summary>
public sealed record WorkspaceWidget(
    string Id,
    string Kind,
    string TitleAr,
    string TitleEn,
    IReadOnlyDictionary<string, object>? Payload = null);
