namespace LanreRen.Host.Endpoints;

/// <summary>
/// Role to give a user; a missing company or branch falls back to the caller's own context.
/// </summary>
public sealed record AssignRoleRequest(Guid RoleId, Guid? CompanyId, Guid? BranchId);
