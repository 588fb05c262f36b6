namespace LanreRen.Core.Localization;

/// <summary>A tenant's override of one text key for one locale.</summary>
public sealed class I18nEntry
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public string Locale { get; set; } = string.Empty;
    public string Key { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}
