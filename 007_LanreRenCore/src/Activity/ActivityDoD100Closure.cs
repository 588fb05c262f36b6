/*
 * Tracks which activity codes count as closed. The set is the fixed wave-1 set plus "hotel" plus
 * every code in ActivityPerCodeIsolationRegistry.Entries, built lazily on first use. IsClosed
 * resolves its input through ActivityTaxonomy before the lookup, so callers may pass any spelling
 * that resolves to a closed code.
 */
namespace LanreRen.Core.Activity;

/// <summary>
/// DoD operational closure list (isolation layer across nominal + roster).
/// </summary>
public static class ActivityDoD100Closure
{
    /// <summary>Legacy wave-1 subset (extended in <see cref="AllClosed" />).</summary>
    public static int Wave1Count => Wave1.Count;

    public static bool IsClosed(string? activityCode)
    {
        // Lookup uses the code returned by ActivityTaxonomy.Resolve, not the raw input.
        var c = ActivityTaxonomy.Resolve(activityCode).Code;
        return AllClosed.Value.Contains(c);
    }

    /// <summary>
    /// Reading this forces the lazy build.
    /// </summary>
    public static int ClosedCount => AllClosed.Value.Count;

    public static IReadOnlyCollection<string> Wave1Codes => Wave1;

    public static int TotalPassTarget => ActivityIsolationProgram.OfficialActivityCount;

    /// <summary>
    /// Holds 40 codes matched without case, so Wave1Count is 40.
    /// </summary>
    private static readonly HashSet<string> Wave1 = new(StringComparer.OrdinalIgnoreCase)
    {
        "resort",
        "clinic",
        "laboratory",
        "pharmacy",
        "trading",
        "bakery",
        "restaurant",
        "auto_dealer",
        "real_estate",
        "travel_agency",
        "services",
        "school",
        "manufacturing",
        "association",
        "saas",
        "courier",
        "agricultural_supply",
        "agriculture",
        "apiary",
        "dairy",
        "farm",
        "fish_farm",
        "greenhouse",
        "livestock",
        "poultry",
        "auto_service",
        "body_shop",
        "car_rental",
        "car_wash",
        "fleet_maintenance",
        "motorcycle_repair",
        "tire_service",
        "club",
        "foundation",
        "ngo",
        "recycling",
        "agent_distribution",
        "agent_wholesale",
        "agricultural_distribution",
        "apparel_consignment"
    };

    /// <summary>
    /// Lazy with the default thread-safe mode builds the set once, even under concurrent first
    /// access.
    /// </summary>
    private static readonly Lazy<HashSet<string>> AllClosed = new(BuildAllClosed);

    private static HashSet<string> BuildAllClosed()
    {
        // "hotel" is not in Wave1, so ClosedCount is at least 41.
        var closed = new HashSet<string>(Wave1, StringComparer.OrdinalIgnoreCase) { "hotel" };
        foreach (var e in ActivityPerCodeIsolationRegistry.Entries)
        {
            // Registry codes that duplicate Wave1 or "hotel", ignoring case, collapse into the
            // existing entry.
            closed.Add(e.Code);
        }

        return closed;
    }
}
