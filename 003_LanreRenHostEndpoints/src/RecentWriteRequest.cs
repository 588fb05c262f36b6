namespace LanreRen.Host.Endpoints;

/// <summary>
/// The navigation item the caller just opened.
/// </summary>
public sealed record RecentWriteRequest(string ItemId);
