namespace LanreRen.Host.Endpoints;

/// <summary>
/// Confirm must be the exact text DELETE.
/// </summary>
public sealed record PurgeRequest(string? Confirm);
