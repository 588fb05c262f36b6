namespace LanreRen.Host.Endpoints;

/// <summary>
/// Tenant-default sidebar settings; a null member leaves the stored value unchanged.
/// </summary>
public sealed record PutShellRequest(IReadOnlyList<string?>? MenuOrder, IReadOnlyList<string?>? HiddenMenus, string? Accent, string? Shell, string? Density);
