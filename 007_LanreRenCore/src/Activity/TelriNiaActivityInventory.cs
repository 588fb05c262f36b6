/*
 * Builds one inventory row per activity code by resolving the code through the taxonomy and then
 * querying the catalog, isolation, per-code, dedicated-shell and operational-spec registries for
 * that canonical code. The collected flags and counts feed a four-level gate, which in turn picks
 * the row's notes text, while the UI entry text is chosen from the golden-pack and dedicated
 * flags. All produces a row for each taxonomy node, and SummaryByGate counts rows per gate.
 */
namespace LanreRen.Core.Activity;

/// <summary>Per-code inventory row (gate RED/YELLOW/BLUE/GREEN).</summary>
public sealed record TelriNiaInventoryRow(
    string Activity,
    string NameAr,
    string DomainPack,
    string DepthGate,
    bool ExistingInTaxonomy,
    bool WebIsolatedFolder,
    bool PerCodeDbStub,
    bool DedicatedShell,
    bool LiveOperationalSpec,
    int ProfileScreenCount,
    int OwnedTableDeclarations,
    string ModulePath,
    string UiEntry,
    string Notes);

/// <summary>
/// Cross-code inventory from live registries.
/// Does not invent code lists; all taxonomy nodes are enumerated once.
/// </summary>
public static class TelriNiaActivityInventory
{
    public const string GateRed = "RED";
    public const string GateYellow = "YELLOW";
    public const string GateBlue = "BLUE";
    public const string GateGreen = "GREEN";

    public static TelriNiaInventoryRow For(string? activityCode)
    {
        var node = ActivityTaxonomy.Resolve(activityCode);
        var profile = ActivityCatalog.Resolve(node);
        var manifest = ActivityDataIsolationRegistry.For(node.Code);
        var hasPerCodeStub = ActivityPerCodeIsolationRegistry.TryGet(node.Code, out _);
        // The module path is only composed from the code; nothing checks that the folder exists,
        // and WebIsolatedFolder is set to true regardless.
        var webFolder = $"apps/web/src/activities/{node.Code}";
        var hasDedicated = ActivityDedicatedRegistry.TryGet(node.Code, out _);
        var hasLive = ActivityOperationalSpecRegistry.HasLiveOperationalDepth(node.Code);
        var ownedTables = manifest.OwnedTables.Count;
        var screens = profile.Screens.Count;
        var goldenUi = IsGoldenPackUi(node.Code);
        var gate = ComputeGate(hasLive, goldenUi, hasDedicated, screens, ownedTables);
        // Golden pack UI outranks a dedicated shell when both apply; otherwise the generic
        // dedicated area is named.
        var uiEntry = goldenUi
            ? $"activities/{node.Code} → pack shell"
            : hasDedicated
                ? $"activities/{node.Code} → dedicated shell"
                : $"activities/{node.Code} → ActivityDedicatedArea";

        var notes = gate switch
        {
            GateGreen => "Live KPI/spec + rich UI pack",
            GateBlue => "Dedicated shell / partial vertical",
            GateYellow => "Isolated stub (act_* + codes/) — deepen operations",
            _ => "Missing isolation artifacts",
        };

        return new TelriNiaInventoryRow(
            node.Code,
            node.NameAr,
            node.LivePack ? $"{node.CapabilityPack} (live)" : node.CapabilityPack,
            gate,
            ExistingInTaxonomy: true,
            WebIsolatedFolder: true,
            PerCodeDbStub: hasPerCodeStub,
            DedicatedShell: hasDedicated,
            LiveOperationalSpec: hasLive,
            ProfileScreenCount: screens,
            OwnedTableDeclarations: ownedTables,
            ModulePath: webFolder,
            uiEntry,
            notes);
    }

    public static IReadOnlyList<TelriNiaInventoryRow> All()
        => ActivityTaxonomy.All().Select(n => For(n.Code)).ToArray();

    /// <summary>
    /// Only gates that occur at least once appear as keys; a gate with no rows is absent rather
    /// than counted as zero.
    /// </summary>
    public static IReadOnlyDictionary<string, int> SummaryByGate()
        => All().GroupBy(r => r.DepthGate, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.Count(), StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Exact, case-sensitive match against the resolved code.
    /// </summary>
    private static bool IsGoldenPackUi(string code)
        => code is
            "hotel" or "resort" or "clinic"
            or "bakery" or "school" or "laboratory"
            or "restaurant" or "car_dealer" or "pharmacy"
            or "services" or "central_bakery" or "confectionery"
            or "manufacturing" or "cafe" or "fast_food"
            or "auto_dealer" or "real_estate" or "accounting_firm"
            or "trading";

    /// <summary>
    /// Checks run from highest to lowest, and the first hit wins. Example: a live spec with 20
    /// screens and no golden UI gives BLUE; no live spec, not golden, not dedicated, with 10
    /// screens and no owned tables gives YELLOW; all flags false with 5 screens and no tables gives
    /// RED.
    /// </summary>
    private static string ComputeGate(bool liveSpec, bool goldenUi, bool dedicated, int screens, int ownedTables)
    {
        if (liveSpec && (goldenUi || screens >= 24))
        {
            return GateGreen;
        }

        if (liveSpec || goldenUi || dedicated)
        {
            return GateBlue;
        }

        if (ownedTables > 0 || screens >= 8)
        {
            return GateYellow;
        }

        return GateRed;
    }
}
