namespace LanreRen.Core.Bakery;

/// <summary>Geaggregeerde orderregel (één artikel op een order), voor de bestellingenweergave.</summary>
public sealed record OrderLineSummary(
    Guid ProductId,
    string ProductCode,
    string ProductName,
    decimal Quantity,
    decimal LineAmount);

/// <summary>Eén order-rij voor de bestellingenweergave.</summary>
public sealed record OrderBoardRow(
    Guid Id,
    string Number,
    string State,
    string PartyName,
    DateTimeOffset OrderDate,
    DateTimeOffset? DeliveryDate,
    decimal Total,
    int LineCount,
    IReadOnlyList<OrderLineSummary> Lines);

/// <summary>Read-model voor de bestellingenweergave: KPI's + orders per status.</summary>
public sealed record OrdersDashboard(
    OrdersKpis Kpis,
    IReadOnlyDictionary<string, int> ByState,
    IReadOnlyList<OrderBoardRow> Orders);
