using LanreRen.Core.Activity;

namespace LanreRen.Core.Platform;

/// <summary>
/// Official fleet activities eligible for host smoke / pilot E2E evidence. Distinct from
/// <see cref="ActivityDoD100Closure.Wave1Codes"/> (40-code Playwright pilot pack).
/// Named segments remain the primary source; the fleet remainder closes the rest of the official pack.
/// </summary>
public static class ActivityE2EHostBackedCatalog
{
    /// <summary>
    /// Backing* values are test-family labels, not type references; BackingVerticalDepth holds a
    /// wildcard pattern, so renaming a test class never breaks the build here.
    /// </summary>
    public const string BackingCommerceDemoSa = "CommerceDemoSaHostSmokeTests";
    public const string BackingDedicatedShell = "ActivityDedicatedShellHostSmokeTests";
    /// <summary>
    /// The trailing and inner asterisk matches any family named ActivityRealDepth...HostTests;
    /// treat it as a pattern, not a literal class name.
    /// </summary>
    public const string BackingVerticalDepth = "ActivityRealDepth*HostTests";
    /// <summary>
    /// Segment packs may overlap ("retail" sits in both SalesDocumentCyclePack and
    /// RealDepthPilotPack), so counts must come from the deduped union, not from summing pack
    /// sizes.
    /// </summary>
    public const string BackingFinanceSequential = "FinanceAllActivitiesSequentialTests";
    public const string BackingWave1Commerce = "ActivityE2ECommercePilotTests";
    /// <summary>
    /// The fleet remainder owns every taxonomy code that no named pack lists; adding a code to a
    /// named pack moves it out of the remainder automatically.
    /// </summary>
    public const string BackingWave4Fleet = "Wave4FleetHostSmokeTests";

    /// <summary>12-file matrix input segments.</summary>
    public static IReadOnlyList<string> CommerceDemoSaTradingPack { get; } =
    [
        "wholesale", "general_trading", "supermarket", "minimarket", "hypermarket", "grocery",
        "distribution", "b2b_commerce", "ecommerce", "marketplace", "logistics", "import",
    ];

    /// <summary>8-file matrix input segments.</summary>
    public static IReadOnlyList<string> DedicatedShellDeskPack { get; } =
    [
        "advertising", "data_center", "law_firm", "engineering", "software_company",
        "hosting", "cybersecurity", "consulting",
    ];

    /// <summary>9-file matrix — Vertical Module Pack host runtime input segments.</summary>
    public static IReadOnlyList<string> VerticalModulePack { get; } =
    [
        "accounting_firm", "pharma_wholesale", "fast_food", "cafe", "confectionery",
        "central_bakery", "cloud_kitchen", "construction", "car_dealer",
    ];

    /// <summary>1-file matrix — Sales Documents Cycle Enterprise input segment.</summary>
    public static IReadOnlyList<string> SalesDocumentCyclePack { get; } = ["retail"];

    /// <summary>4-file matrix — Real Depth (SA) pilot segments (hotel, clinic, retail, banking_finance).</summary>
    public static IReadOnlyList<string> RealDepthPilotPack { get; } =
    [
        "hotel", "clinic", "retail", "banking_finance",
    ];

    /// <summary>20-file matrix — specialization input segments.</summary>
    public static IReadOnlyList<string> Wave3SpecializationPack { get; } =
    [
        "architecture", "design_agency", "cleaning", "catering", "delivery",
        "contractor", "clothing", "electronics", "hardware", "furniture",
        "bookstore", "beverage", "butchery", "cold_chain", "cosmetics",
        "fitness_center", "gym", "barbershop", "beauty_salon", "laundry",
    ];

    /// <summary>All activities backed by named host-smoke / pilot test families (deduped).</summary>
    public static IReadOnlyList<string> NamedHostBackedPacks() =>
        CommerceDemoSaTradingPack
            .Concat(DedicatedShellDeskPack)
            .Concat(VerticalModulePack)
            .Concat(SalesDocumentCyclePack)
            .Concat(RealDepthPilotPack)
            .Concat(Wave3SpecializationPack)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(c => c, StringComparer.OrdinalIgnoreCase)
            .ToArray();

    /// <summary>
    /// Official taxonomy codes not covered by the named segments.
    /// </summary>
    public static IReadOnlyList<string> Wave4RemainingFleetPack() =>
        ActivityTaxonomy.All()
            .Select(n => n.Code)
            .Where(c => !NamedHostBackedPacks().Contains(c, StringComparer.OrdinalIgnoreCase))
            .OrderBy(c => c, StringComparer.OrdinalIgnoreCase)
            .ToArray();

    /// <summary>Named segments plus the fleet remainder, deduped and ordered.</summary>
    public static IReadOnlyList<string> AllHostBacked() =>
        NamedHostBackedPacks()
            .Concat(Wave4RemainingFleetPack())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(c => c, StringComparer.OrdinalIgnoreCase)
            .ToArray();
}
