namespace LanreRen.Core.RealEstate;

/// <summary>Core marketing workspace — parties/projects/invoice-deposit CRM only; rental units stay in construction module.</summary>
public static class RealEstateMarketingCapability
{
    /// <summary>
    /// Shares the id "real_estate" with a pilot code, so IsDedicated here holds only for that exact
    /// trimmed code, case ignored.
    /// </summary>
    public const string MenuId = "real_estate";

    /// <summary>Dedicated CRM host: <c>activity.module.construction.console</c> with <c>activityCode: real_estate</c>.</summary>
    public static bool IsDedicated(string? activityCode)
        => string.Equals(activityCode?.Trim(), MenuId, StringComparison.OrdinalIgnoreCase);

    public static readonly string[] Screens =
    [
        "RE-MKT-DASH",
        "RE-MKT-LEAD",
        "RE-MKT-OPP",
        "RE-MKT-PRJ",
        "RE-UNIT-L/O",
        "RE-MKT-RSV",
        "RE-RP-PIPE",
        "RE-RP-COLL",
    ];
}
