namespace LanreRen.Core.Masters;

// Maps a role key to an account within a tenant/company and optional branch and activity.
public sealed class AccountRoleAssignment
{
    /// <summary>
    /// RoleKey, company and optional branch/activity together select one account; AccountCode and
    /// AccountId both name it.
    /// </summary>
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string RoleKey { get; set; } = string.Empty;
    public string AccountCode { get; set; } = string.Empty;
    public string? ActivityCode { get; set; }
    public Guid AccountId { get; set; }
}
