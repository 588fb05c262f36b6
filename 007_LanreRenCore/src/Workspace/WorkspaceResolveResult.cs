namespace LanreRen.Core.Workspace;

/// <summary>
/// Permissions, PrimaryMenuId and PrimaryDeskId default to null when omitted, so callers must
/// handle absence. Record equality compares the list members by reference only.
/// </summary>
public sealed record WorkspaceResolveResult(
    string ActivityCode,
    string ActivityNameAr,
    string ActivityNameEn,
    IReadOnlyList<string> Menus,
    IReadOnlyList<string> RoleCodes,
    IReadOnlyList<WorkspaceQuickAction> QuickActions,
    IReadOnlyList<WorkspaceWidget> Widgets,
    string WorkspaceKind,
    bool LegalAccountantMode,
    string? PrimaryMenuId = null,
    string? PrimaryDeskId = null,
    IReadOnlyList<WorkspacePermission>? Permissions = null);
