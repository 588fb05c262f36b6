namespace LanreRen.Core.Commerce;

/// <summary>
/// Enterprise-only wholesale/distribution pipeline guard: trading is the general
/// commerce pilot; "wholesale" selects the additional distribution/fulfillment
/// pipeline layered onto the trading experience.
/// </summary>
public static class WholesaleDistributionCapability
{
    public const string RoutePrefix = "/v1/wholesale";

    private static readonly HashSet<string> Codes = new(StringComparer.OrdinalIgnoreCase)
    {
        "trading",
        "wholesale"
    };

    public static bool Applies(string? activityCode)
    {
        if (string.IsNullOrWhiteSpace(activityCode))
        {
            return false;
        }

        // The code is first resolved through the taxonomy, so aliases that resolve to "trading" or
        // "wholesale" also apply.
        var code = Activity.ActivityTaxonomy.Resolve(activityCode).Code;
        return Codes.Contains(code);
    }

    /// <summary>
    /// Returns the resolved canonical code when the pipeline applies, and an empty string
    /// otherwise, never null.
    /// </summary>
    public static string Normalize(string? activityCode)
    {
        if (!Applies(activityCode))
        {
            return string.Empty;
        }

        return Activity.ActivityTaxonomy.Resolve(activityCode!).Code;
    }
}
