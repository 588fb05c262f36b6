namespace LanreRen.Core.Licensing;

/// <summary>What a signed licence code grants: the licensee and the expiry.</summary>
public sealed class LicenseDocument
{
    public string CompanyName { get; init; } = string.Empty;
    public string Phone { get; init; } = string.Empty;
    public string RegistryNumber { get; init; } = string.Empty;
    public string Activity { get; init; } = string.Empty;
    public DateTimeOffset ExpiresAt { get; init; }
}
