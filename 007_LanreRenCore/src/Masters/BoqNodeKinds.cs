namespace LanreRen.Core.Masters;

/// <summary>
/// Fixed vocabulary for ProjectWbsNode.NodeKind (BOQ structure).
/// Construction BOQ uses Section (group header) and Item (measured bill line).
/// </summary>
public static class BoqNodeKinds
{
    /// <summary>BOQ grouping heading.</summary>
    public const string Section = "Section";
    /// <summary>Measured BOQ line — qty/rate/claims.</summary>
    public const string Item = "Item";

    /// <summary><see cref="Section"/> for a (trimmed, case-insensitive) Section value; otherwise <see cref="Item"/>.</summary>
    public static string Canonical(string? value) =>
        string.Equals(value?.Trim(), Section, StringComparison.OrdinalIgnoreCase) ? Section : Item;
}
