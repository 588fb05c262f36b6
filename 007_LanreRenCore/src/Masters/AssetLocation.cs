namespace LanreRen.Core.Masters;

/// <summary>
/// A location scoped by tenant and company, with an optional branch for operating scope.
/// </summary>
public sealed class AssetLocation
{
    public Guid Id { get; set; }
    // Top-level masters carry the tenant + company scope. BranchId remains the
    // optional operating scope, not the only organizational filter.
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? LocalName { get; set; }
    public string? AddressLine { get; set; }
    public int SortOrder { get; set; }
    /// <summary>
    /// Status is free text, defaulting to "Active".
    /// </summary>
    public string Status { get; set; } = "Active";
}
