/*
 * String constants for bakery product kinds, recipe, production and dispatch states, and
 * production demand sources. Each value equals its member name.
 */
namespace LanreRen.Core.Bakery;

public static class BakeryProductKinds
{
    public const string RawMaterial = "RawMaterial";
    public const string SemiFinished = "SemiFinished";
    public const string FinishedProduct = "FinishedProduct";
    public const string Packaging = "Packaging";
}

public static class BakeryRecipeStates
{
    public const string Draft = "Draft";
    public const string Approved = "Approved";
    public const string Retired = "Retired";
}

/// <summary>
/// Draft and Approved share their strings with BakeryRecipeStates, so recipe and production states
/// must be read from their own fields. Completed and Closed are separate values.
/// </summary>
public static class BakeryProductionStates
{
    public const string Draft = "Draft";
    public const string Approved = "Approved";
    public const string Released = "Released";
    public const string InProduction = "InProduction";
    public const string Completed = "Completed";
    public const string Closed = "Closed";
    public const string Cancelled = "Cancelled";
}

/// <summary>
/// Where a production run's demand comes from: a customer, a showroom, or stock.
/// </summary>
public static class BakeryProductionDemandSources
{
    public const string Customer = "Customer";
    public const string Showroom = "Showroom";
    public const string Stock = "Stock";
}

/// <summary>
/// Dispatch state values. Settled is separate from Dispatched.
/// </summary>
public static class BakeryDispatchStates
{
    public const string Planned = "Planned";
    public const string Loading = "Loading";
    public const string Dispatched = "Dispatched";
    public const string Settled = "Settled";
    public const string Cancelled = "Cancelled";
}
