namespace LanreRen.Core.Bakery;

/// <summary>
/// Sales of one whole week; WeeksAgo 0 is the week ending the day before the plan date.
/// </summary>
public sealed record WeeklyForecastBucket(int WeeksAgo, DateTime WeekStart, decimal Quantity);

/// <summary>
/// Weekday-adjusted forecast for one finished good. WeekdayIndex has seven entries, Sunday first.
/// </summary>
public sealed record SeasonalForecastLine(
    Guid ProductId,
    string ProductCode,
    string ProductName,
    decimal OverallDaily,
    decimal SeasonalDaily,
    decimal SuggestedProduction,
    IReadOnlyList<WeeklyForecastBucket> WeeklyHistory,
    IReadOnlyList<decimal> WeekdayIndex);

/// <summary>
/// Seasonal forecast lines plus the MRP plan for the same horizon.
/// </summary>
public sealed record ForecastPlan(
    int LookbackDays,
    int HorizonWeeks,
    IReadOnlyList<SeasonalForecastLine> Lines,
    MrpPlan Mrp);
