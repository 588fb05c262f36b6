/*
 * Maps deprecated activity codes onto the canonical lane they now share. It resolves any code to
 * its lane by checking this merge map first and then the taxonomy alias map. The merge map is the
 * union of an apparel map and a construction map, built on first use. Canonicalize feeds the lane
 * comparison in ActivityOperatingScope. The two Try methods translate a picker value or a legacy
 * document prefix and report whether the resulting code is official in ActivityTaxonomy.
 */
namespace LanreRen.Core.Activity;

/// <summary>
/// Deprecated imported codes that share one canonical operational lane.
/// </summary>
public static class ActivityNominalMerge
{
    /// <summary>
    /// This is the case-insensitive union of both legacy maps, and the first read triggers the
    /// build.
    /// </summary>
    public static IReadOnlyDictionary<string, string> LegacyToCanonical => LegacyToCanonicalLazy.Value;

    /// <summary>
    /// Lazy is needed because static initializers run in textual order. The two source dictionaries
    /// are declared further down, so building the union eagerly here would read them before they
    /// are assigned.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, string>> LegacyToCanonicalLazy =
        new(BuildLegacyToCanonical);

    private static IReadOnlyDictionary<string, string> BuildLegacyToCanonical()
    {
        // Apparel entries are copied first and construction entries second, so a key present in
        // both would take the construction value. The indexer overwrites on a duplicate key
        // instead of throwing.
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var kv in ApparelLegacyToCanonical)
            map[kv.Key] = kv.Value;
        foreach (var kv in ConstructionLegacyToCanonical)
            map[kv.Key] = kv.Value;
        return map;
    }

    /// <summary>
    /// TryPickerStorageAlias consults only this map.
    /// </summary>
    private static IReadOnlyDictionary<string, string> ApparelLegacyToCanonical { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["clothing_consignment"] = "apparel_consignment",
    };

    /// <summary>
    /// Many sub-specialty codes collapse into one lane. For example, 'cst_bridges_concrete_bridge',
    /// 'cst_roads' and 'cst_rail_metro_track' all map to 'cst_roads_bridges_rail', while some
    /// siblings go elsewhere, such as 'cst_bridges_steel_bridge' to 'cst_metal_structures'. No
    /// value is itself a key, so a lookup resolves in one step.
    /// </summary>
    private static IReadOnlyDictionary<string, string> ConstructionLegacyToCanonical { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["architecture"] = "general_contracting",
        ["construction"] = "general_contracting",
        ["contractor"] = "general_contracting",
        ["cst_bridges"] = "cst_roads_bridges_rail",
        ["cst_bridges_concrete_bridge"] = "cst_roads_bridges_rail",
        ["cst_bridges_overpass"] = "cst_roads_bridges_rail",
        ["cst_bridges_steel_bridge"] = "cst_metal_structures",
        ["cst_bridges_tunnel"] = "cst_tunnels",
        ["cst_buildings_commercial"] = "cst_buildings",
        ["cst_buildings_epc_buildings"] = "cst_buildings",
        ["cst_buildings_hospitals"] = "cst_buildings",
        ["cst_buildings_hotels"] = "cst_buildings",
        ["cst_buildings_industrial"] = "cst_buildings",
        ["cst_buildings_residential"] = "cst_buildings",
        ["cst_buildings_towers"] = "cst_buildings",
        ["cst_dredging"] = "cst_marine_dredging",
        ["cst_dredging_capital_dredging"] = "cst_marine_dredging",
        ["cst_dredging_maintenance_dredging"] = "cst_marine_dredging",
        ["cst_dredging_reclamation"] = "cst_land_reclamation",
        ["cst_electrical"] = "cst_public_works_power",
        ["cst_electrical_hv"] = "cst_public_works_power",
        ["cst_electrical_lv"] = "cst_public_works_power",
        ["cst_electrical_mv"] = "cst_public_works_power",
        ["cst_electrical_oh_lines"] = "cst_public_works_power",
        ["cst_electrical_substations"] = "cst_public_works_power",
        ["cst_electromechanical"] = "cst_mep_telecom",
        ["cst_electromechanical_conveyors"] = "cst_mep_telecom",
        ["cst_electromechanical_elevators"] = "cst_mep_telecom",
        ["cst_electromechanical_firefighting"] = "cst_mep_telecom",
        ["cst_electromechanical_hvac"] = "cst_mep_telecom",
        ["cst_electromechanical_pumps"] = "cst_mep_telecom",
        ["cst_finishing"] = "cst_specialty_trades",
        ["cst_finishing_aluminum"] = "cst_specialty_trades",
        ["cst_finishing_ceilings"] = "cst_specialty_trades",
        ["cst_finishing_flooring"] = "cst_specialty_trades",
        ["cst_finishing_joinery"] = "cst_specialty_trades",
        ["cst_finishing_paint"] = "cst_specialty_trades",
        ["cst_finishing_plaster"] = "cst_specialty_trades",
        ["cst_insulation"] = "cst_specialty_trades",
        ["cst_insulation_chemical"] = "cst_specialty_trades",
        ["cst_insulation_tank"] = "cst_specialty_trades",
        ["cst_insulation_thermal"] = "cst_specialty_trades",
        ["cst_insulation_waterproofing"] = "cst_specialty_trades",
        ["cst_landscape"] = "cst_specialty_trades",
        ["cst_landscape_hardscape"] = "cst_specialty_trades",
        ["cst_landscape_irrigation"] = "cst_specialty_trades",
        ["cst_landscape_planting"] = "cst_specialty_trades",
        ["cst_marine"] = "cst_marine_dredging",
        ["cst_marine_breakwaters"] = "cst_marine_dredging",
        ["cst_marine_ports"] = "cst_marine_dredging",
        ["cst_marine_protection"] = "cst_marine_dredging",
        ["cst_marine_quays"] = "cst_marine_dredging",
        ["cst_piling"] = "cst_foundations",
        ["cst_piling_bored_piles"] = "cst_foundations",
        ["cst_piling_diaphragm"] = "cst_foundations",
        ["cst_piling_driven_piles"] = "cst_foundations",
        ["cst_piling_soil_improve"] = "cst_foundations",
        ["cst_plumbing"] = "cst_specialty_trades",
        ["cst_plumbing_drainage"] = "cst_specialty_trades",
        ["cst_plumbing_fixtures"] = "cst_specialty_trades",
        ["cst_plumbing_supply"] = "cst_specialty_trades",
        ["cst_public_works"] = "cst_public_works_power",
        ["cst_public_works_canals"] = "cst_public_works_power",
        ["cst_public_works_drainage"] = "cst_public_works_power",
        ["cst_public_works_earthworks"] = "cst_public_works_power",
        ["cst_public_works_irrigation"] = "cst_public_works_power",
        ["cst_rail_metro"] = "cst_roads_bridges_rail",
        ["cst_rail_metro_signaling"] = "cst_roads_bridges_rail",
        ["cst_rail_metro_stations"] = "cst_roads_bridges_rail",
        ["cst_rail_metro_track"] = "cst_roads_bridges_rail",
        ["cst_rail_metro_traction"] = "cst_roads_bridges_rail",
        ["cst_roads"] = "cst_roads_bridges_rail",
        ["cst_roads_drainage"] = "cst_roads_bridges_rail",
        ["cst_roads_highways"] = "cst_roads_bridges_rail",
        ["cst_roads_internal_roads"] = "cst_roads_bridges_rail",
        ["cst_roads_pavement"] = "cst_roads_bridges_rail",
        ["cst_soil_improvement"] = "cst_foundations",
        ["cst_soil_improvement_compaction"] = "cst_foundations",
        ["cst_soil_improvement_grouting"] = "cst_foundations",
        ["cst_soil_improvement_replacement"] = "cst_foundations",
        ["cst_telecom"] = "cst_mep_telecom",
        ["cst_telecom_cctv"] = "cst_mep_telecom",
        ["cst_telecom_datacenter"] = "cst_mep_telecom",
        ["cst_telecom_fiber"] = "cst_mep_telecom",
        ["cst_telecom_structured_cabling"] = "cst_mep_telecom",
        ["cst_telecom_towers"] = "cst_mep_telecom",
        ["cst_wastewater"] = "cst_utilities_networks",
        ["cst_wastewater_force_main"] = "cst_utilities_networks",
        ["cst_wastewater_gravity_sewer"] = "cst_utilities_networks",
        ["cst_wastewater_lift_station"] = "cst_utilities_networks",
        ["cst_wastewater_wwtp"] = "cst_utilities_networks",
        ["cst_water"] = "cst_utilities_networks",
        ["cst_water_distribution"] = "cst_utilities_networks",
        ["cst_water_pumping"] = "cst_utilities_networks",
        ["cst_water_tanks"] = "cst_utilities_networks",
        ["cst_water_treatment_plant"] = "cst_utilities_networks",
        ["engineering"] = "general_contracting",
    };

    /// <summary>
    /// Returns true only for a non-empty normalized code that is a key of the merge map. The
    /// canonical lane codes themselves return false.
    /// </summary>
    public static bool IsLegacyMergedCode(string? code)
    {
        var normalized = ActivityTaxonomy.Normalize(code);
        return normalized.Length > 0 && LegacyToCanonical.ContainsKey(normalized);
    }

    /// <summary>
    /// Resolution runs in this order: an empty code stays empty, a merged legacy code returns its
    /// lane, and an alias returns its official code. Anything else is returned normalized but
    /// otherwise unchanged, whether or not it is official. For example, a code that normalizes to
    /// 'cst_bridges_tunnel' returns 'cst_tunnels'.
    /// </summary>
    public static string Canonicalize(string? code)
    {
        var normalized = ActivityTaxonomy.Normalize(code);
        if (normalized.Length == 0)
            return normalized;

        // The merge map is checked before the aliases, so a code present in both resolves to its
        // merged lane.
        if (LegacyToCanonical.TryGetValue(normalized, out var merged))
            return merged;

        var alias = ActivityTaxonomy.AliasMap();
        if (alias.TryGetValue(normalized, out var official))
            return official;

        if (!ActivityTaxonomy.TryGetOfficialExact(normalized, out _))
            return normalized;

        return normalized;
    }

    /// <summary>
    /// Only the apparel map is used here, so construction legacy codes return false. canonicalCode
    /// is set to the mapped code even when the method returns false because that code is not
    /// official. For 'clothing_consignment' it becomes 'apparel_consignment', and the return value
    /// then depends on TryGetOfficial.
    /// </summary>
    public static bool TryPickerStorageAlias(string? operatingCode, out string canonicalCode)
    {
        canonicalCode = "";
        var normalized = ActivityTaxonomy.Normalize(operatingCode);
        if (normalized.Length == 0)
            return false;

        if (!ApparelLegacyToCanonical.TryGetValue(normalized, out var canonical))
            return false;

        canonicalCode = canonical;
        return ActivityTaxonomy.TryGetOfficial(canonical, out _);
    }

    /// <summary>
    /// Works like TryPickerStorageAlias but over the full merge map, so construction prefixes
    /// translate too, for example 'cst_piling' to 'cst_foundations'. On an empty or unknown prefix
    /// canonicalCode stays empty. On a known prefix it is set even if the lane is not official.
    /// </summary>
    public static bool TryCanonicalizeLegacyDocPrefix(string? prefix, out string canonicalCode)
    {
        canonicalCode = "";
        var normalized = ActivityTaxonomy.Normalize(prefix);
        if (normalized.Length == 0)
            return false;

        if (!LegacyToCanonical.TryGetValue(normalized, out var canonical))
            return false;

        canonicalCode = canonical;
        return ActivityTaxonomy.TryGetOfficial(canonical, out _);
    }
}
