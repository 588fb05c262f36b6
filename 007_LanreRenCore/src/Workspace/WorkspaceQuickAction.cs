/*
 * Immutable record listed in WorkspaceResolveResult.QuickActions; equality compares all four
 * strings by value.
 */
namespace LanreRen.Core.Workspace;

public sealed record WorkspaceQuickAction(
    string Id,
    string LabelAr,
    string LabelEn,
    string ScreenId);
