/*
 * Plain identity records scoped by tenant: user accounts with a password hash and an optional MFA
 * secret, roles identified by code, and UserRole rows that link a user to a role with optional
 * company and branch columns.
 */
namespace LanreRen.Core.Identity;

public sealed class UserAccount
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public string Email { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string PasswordHash { get; set; } = string.Empty;
    public bool MfaEnabled { get; set; }
    public string? MfaSecret { get; set; }
    /// <summary>
    /// New accounts start active unless set otherwise.
    /// </summary>
    public bool IsActive { get; set; } = true;
    public DateTimeOffset CreatedAt { get; set; }
}

public sealed class Role
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}

public sealed class UserRole
{
    public Guid UserId { get; set; }
    public Guid RoleId { get; set; }
    public Guid TenantId { get; set; }
    public Guid? CompanyId { get; set; }
    public Guid? BranchId { get; set; }
}
