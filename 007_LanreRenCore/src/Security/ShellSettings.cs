namespace LanreRen.Core.Security;

/// <summary>
/// Sidebar layout: menu order, hidden menus, colours and density. The row with no UserId is the
/// tenant default; a new instance holds the built-in defaults. The lists are stored as JSON text
/// written by <see cref="ShellSettingsCodec"/>.
/// </summary>
public sealed class ShellSettings
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid? UserId { get; set; }
    public string MenuOrderJson { get; set; } = "[]";
    public string HiddenMenusJson { get; set; } = "[]";
    public string Accent { get; set; } = "#1e56a0";
    public string Shell { get; set; } = "#163a72";
    public string Density { get; set; } = "comfortable";
    public DateTimeOffset UpdatedAt { get; set; }
}
