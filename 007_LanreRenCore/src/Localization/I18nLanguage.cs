namespace LanreRen.Core.Localization;

/// <summary>
/// A language offered to one tenant. System languages come from <see cref="I18nCatalog.Languages"/>
/// and keep their code; Dictionary names the built-in texts ("ar" or "en") the language starts
/// from.
/// </summary>
public sealed class I18nLanguage
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string NativeName { get; set; } = string.Empty;
    public string Dictionary { get; set; } = "ar";
    public string Direction { get; set; } = "rtl";
    public bool IsSystem { get; set; }
    public string Status { get; set; } = "Active";
}
