namespace LanreRen.Host.Endpoints;

/// <summary>
/// One product's rate on a price list.
/// </summary>
public sealed record PriceListItemRequest(Guid ProductId, decimal Rate);
