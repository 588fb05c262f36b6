namespace LanreRen.Host.Endpoints;

/// <summary>
/// A price list with all its items; the items replace the stored ones.
/// </summary>
public sealed record PriceListRequest(string Code, string Name, string Currency, string Kind, bool IsDefault, string Status, List<PriceListItemRequest>? Items);
