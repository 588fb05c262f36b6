/*
 * Decides whether an activity code belongs to the fixed B1 pilot list, and holds a smaller gold
 * list of pilots with deeper engine support.
 */
namespace LanreRen.Core.Activity;

public static class B1PilotReferenceRegistry
{
    public static bool IsB1Pilot(string? activityCode)
    {
        var code = ActivityTaxonomy.Normalize(activityCode);
        if (code.Length == 0)
        {
            return false;
        }

        // Resolving before comparing lets an alias or variant code count as a pilot when the
        // taxonomy maps it to a listed canonical code.
        code = ActivityTaxonomy.Resolve(code).Code;
        return ActivityCodes.Any(c => string.Equals(c, code, StringComparison.OrdinalIgnoreCase));
    }

    public static IReadOnlyList<string> ActivityCodes { get; } =
    [
        "trading",
        "restaurant",
        "retail",
        "bakery",
        "auto_dealer",
        "accounting_firm",
        "clinic",
        "pharmacy",
        "law_firm",
        "construction",
        "hotel",
        "wholesale",
        "manufacturing",
        "school",
        "consulting",
    ];

    /// <summary>B1 pilots with dedicated engine depth (gold references).</summary>
    public static IReadOnlyList<string> GoldEngDepthCodes { get; } =
    [
        "bakery",
        "auto_dealer",
        "accounting_firm",
        "hotel",
        "trading",
        "pharmacy",
    ];
}
