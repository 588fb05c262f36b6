namespace LanreRen.Host.Endpoints;

/// <summary>
/// The caller's full favourites list, in display order.
/// </summary>
public sealed record FavoriteWriteRequest(List<FavoriteItemRequest>? Items);
