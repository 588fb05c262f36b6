namespace LanreRen.Core.Commerce;

/// <summary>Price waterfall result for wholesale delivery.</summary>
public sealed record WholesalePriceQuote(
    decimal UnitPrice,
    string Source,
    int Rank,
    decimal? MinimumSellingPrice,
    bool BelowMinimum);
