namespace LanreRen.Core.Desktop;

/// <summary>
/// A company logo copied into the local cache. RelativeLogoPath is a bare file name inside the
/// logos directory, or a path relative to the content root.
/// </summary>
public sealed class DesktopCompanyLogoCacheEntry
{
    public Guid CompanyId { get; init; }
    public string Code { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public Guid AttachmentId { get; init; }
    public string RelativeLogoPath { get; init; } = string.Empty;
}
