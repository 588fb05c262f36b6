namespace LanreRen.Core.Output;

/// <summary>
/// Shared catalogue of printable document types.
/// </summary>
public static class PrintDocTypeCatalog
{
    /// <summary>
    /// One printable document type: DocType is the stable key, TemplateKey the print template it
    /// uses, LabelAr the Arabic title and Category its group ("activity", …). IsSystem marks the
    /// built-in system documents; Enabled whether it can be printed.
    /// </summary>
    public sealed record Entry(
        string DocType,
        string TemplateKey,
        string LabelAr,
        string Category,
        bool IsSystem,
        bool Enabled);
}
