namespace LanreRen.Host.Endpoints;

/// <summary>
/// One favourite: a navigation item id with an optional label and folder.
/// </summary>
public sealed record FavoriteItemRequest(string ItemId, string? Label, string? Folder);
