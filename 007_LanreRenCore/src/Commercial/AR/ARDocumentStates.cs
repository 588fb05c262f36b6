namespace LanreRen.Core.Commercial.AR;

/// <summary>
/// States of receivable-side commercial documents.
/// </summary>
public static class ARDocumentStates
{
    public const string Draft = "Draft";
}
