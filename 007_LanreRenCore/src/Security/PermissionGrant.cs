namespace LanreRen.Core.Security;

/// <summary>
/// One role's allow or deny on a document type and action. "*" in DocType or Action stands for
/// every document type or every action.
/// </summary>
public sealed class PermissionGrant
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid RoleId { get; set; }
    public string DocType { get; set; } = string.Empty;
    public string Action { get; set; } = string.Empty;

    /// <summary>A deny wins over any allow that matches the same request.</summary>
    public bool Deny { get; set; }
}
