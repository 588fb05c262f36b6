namespace LanreRen.Core.Security;

/// <summary>
/// A field that role field policies can govern. Deconstructs to (DocType, Field, LabelAr); Kind
/// tells the shell what sort of value the field holds.
/// </summary>
public readonly record struct FieldCatalogEntry(string DocType, string Field, string LabelAr)
{
    public string Kind { get; init; }
}
