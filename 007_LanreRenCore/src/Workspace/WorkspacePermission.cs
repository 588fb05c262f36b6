/*
 * Immutable value record, carried in the optional Permissions list of WorkspaceResolveResult.
 */
namespace LanreRen.Core.Workspace;

public sealed record WorkspacePermission(
    string DocType,
    string Action,
    bool Deny);
