/*
 * Immutable record describing one catalog module, including the predicate that decides whether an
 * activity profile enables it.
 */
namespace LanreRen.Core.Activity;

public sealed record ActivityModuleDescriptor(
    string ModuleId,
    ActivityModuleKind Kind,
    string? ApiRoutePrefix,
    string NavigationMenuId,
    string NameAr,
    string NameEn,
    IReadOnlyList<string> MaintenanceRoots,
    IReadOnlyList<string> ScreenIdPrefixes,
    Func<ActivityProfile, bool> IsEnabled);
