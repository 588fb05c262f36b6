namespace LanreRen.Core.Workspace;

/// <summary>
/// Permissions, PrimaryMenu and PrimaryDesk default to null when omitted, so callers must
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
    string LayoutMode,
    bool LegalAccountantMode,
    string? PrimaryMenu = null,
    string? PrimaryDesk = null,
    IReadOnlyList<WorkspacePermission>? Permissions = null);
