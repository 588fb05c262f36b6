namespace LanreRen.Core.Tenancy;

/// <summary>
/// A branch of one company. At most one active branch per company is the default; a blank
/// IndustryCode means the branch follows the company activity.
/// </summary>
public sealed class Branch
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? LocalName { get; set; }
    public string Status { get; set; } = "Active";
    public bool IsDefault { get; set; }
    public string? IndustryCode { get; set; }
    public string? Phone { get; set; }
    public string? AddressLine { get; set; }
    public string? City { get; set; }
    public string? Notes { get; set; }
    public DateTimeOffset? CreatedAt { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }
}
