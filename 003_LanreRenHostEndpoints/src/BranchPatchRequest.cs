namespace LanreRen.Host.Endpoints;

/// <summary>
/// PATCH body of a branch; a null member leaves the stored value unchanged, and CompanyId may only repeat the branch's own company.
/// </summary>
public sealed record BranchPatchRequest(Guid? CompanyId, string? Code, string? Name, string? LocalName, string? IndustryCode, string? Status, bool? IsDefault, string? Phone, string? AddressLine, string? City, string? Notes);
