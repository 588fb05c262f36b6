namespace LanreRen.Core.Security;

/// <summary>
/// One role's access mode for one field of a document type: View, ReadOnly or Hidden
/// (see <see cref="FieldPolicyRules"/>).
/// </summary>
public sealed class FieldPolicy
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid RoleId { get; set; }
    public string DocType { get; set; } = string.Empty;
    public string Field { get; set; } = string.Empty;
    public string Mode { get; set; } = FieldPolicyRules.View;
}
