namespace LanreRen.Core.Activity;

/// <summary>
/// ActivitySetupRow — flat spec for activity setup UI (option codes never shown as primary copy).
/// </summary>
public sealed record ActivitySetupRow(
    ActivitySetupRowKind Kind,
    string Code,
    string Label,
    string Category,
    int Depth = 0,
    string SearchText = "")
{
    /// <summary>
    /// Only Activity rows can be selected; other kinds are for display only.
    /// </summary>
    public bool IsSelectable => Kind == ActivitySetupRowKind.Activity;
}
