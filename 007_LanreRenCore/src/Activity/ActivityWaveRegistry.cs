/*
 * Collapses a detailed matrix wave label, optionally qualified by a business category, into a
 * short program wave code from W1 to W6, and separately holds a static table that maps taxonomy
 * activity codes straight to such a code. The method and the table do not consult each other, so a
 * category name and a same-named code can land in different waves: category "construction" yields
 * W5 in the method, while code "construction" is W4 in the table. The table compares keys ignoring
 * case, and because it is filled through indexer assignments, a repeated key would overwrite the
 * earlier entry instead of throwing.
 */
namespace LanreRen.Core.Activity;

public static class ActivityWaveRegistry
{
    /// <summary>
    /// Resolves in a fixed order: known matrix waves first, then category overrides, then the W4
    /// fallback. Matrix wave matches are exact and case-sensitive, and the category only matters
    /// when no named wave matched; for example ("W1_AUTOMOTIVE", "banking") returns W1, but
    /// ("W4_TRADE_COMMERCE", "agriculture") returns W5.
    /// </summary>
    public static string ProgramWave(string matrixWave, string? category = null)
    {
        // W0_CLOSE_GAPS is folded into W1 alongside the first-wave sectors, so there is no W0
        // result.
        if (matrixWave is "W0_CLOSE_GAPS" or "W1_AUTOMOTIVE" or "W1_BAKERY_FAMILY")
        {
            return "W1";
        }

        if (matrixWave is "W2_HEALTH" or "W2_HOSPITALITY" or "W2_PHARMA")
        {
            return "W2";
        }

        if (matrixWave is "W3_REAL_ESTATE" or "W3_FOOD_POS")
        {
            return "W3";
        }

        // W5 is reachable both from these two industry waves and, further down, from the category
        // overrides.
        if (matrixWave is "W5_AGRI" or "W5_INDUSTRIAL")
        {
            return "W5";
        }

        if (matrixWave == "W6_SERVICES_CIVIC")
        {
            return "W6";
        }

        // Category overrides sit after every named wave but before the W4 check, so they can pull
        // an unrecognised or trade-commerce wave into W5; the category test is exact and
        // case-sensitive, so "Agriculture" does not match.
        if (!string.IsNullOrEmpty(category)
            && category is "agriculture" or "manufacturing" or "construction" or "logistics" or "industry")
        {
            return "W5";
        }

        // Only the exact string "banking" reaches W6 here; table codes such as banking_finance are
        // not examined by this method.
        if (!string.IsNullOrEmpty(category) && category == "banking")
        {
            return "W6";
        }

        if (matrixWave is "W4_TRADE_COMMERCE")
        {
            return "W4";
        }

        // Any input not matched above, including an empty or misspelled wave with no qualifying
        // category, falls back to W4.
        return "W4";
    }

    /// <summary>All taxonomy codes → program wave (never omit).</summary>
    public static IReadOnlyDictionary<string, string> CodeToProgramWave { get; } =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["agricultural_supply"] = "W5", ["agriculture"] = "W5", ["apiary"] = "W5", ["dairy"] = "W5",
            ["farm"] = "W5", ["fish_farm"] = "W5", ["greenhouse"] = "W5", ["livestock"] = "W5", ["poultry"] = "W5",
            ["auto_dealer"] = "W1", ["auto_service"] = "W1", ["body_shop"] = "W1", ["car_rental"] = "W1",
            ["car_wash"] = "W1", ["fleet_maintenance"] = "W1", ["motorcycle_repair"] = "W1", ["tire_service"] = "W1",
            ["association"] = "W6", ["club"] = "W6", ["foundation"] = "W6", ["ngo"] = "W6", ["recycling"] = "W6", ["sports_club"] = "W6",
            ["agent_distribution"] = "W4", ["agent_wholesale"] = "W4", ["agricultural_distribution"] = "W4", ["apparel_consignment"] = "W4",
            ["auto_parts"] = "W1", ["b2b_commerce"] = "W4", ["bookstore"] = "W4", ["building_materials"] = "W4", ["butchery"] = "W4",
            ["car_dealer"] = "W1", ["clothing"] = "W4", ["cosmetics"] = "W4", ["d2c"] = "W4", ["distribution"] = "W4",
            ["ecommerce"] = "W4", ["electronics"] = "W4", ["fish_market"] = "W4", ["flower_shop"] = "W4", ["fruit_vegetable"] = "W4",
            ["fuel_station"] = "W4", ["furniture"] = "W4", ["general_trading"] = "W4", ["gift_shop"] = "W4", ["grocery"] = "W4",
            ["hardware"] = "W4", ["hypermarket"] = "W4", ["import"] = "W4", ["import_export"] = "W4", ["industrial_trading"] = "W4",
            ["jewelry"] = "W4", ["marketplace"] = "W4", ["minimarket"] = "W4", ["mobile"] = "W4", ["pet_shop"] = "W4",
            ["produce_distribution"] = "W4", ["retail"] = "W4", ["shoes"] = "W4", ["steel_trading"] = "W4", ["supermarket"] = "W4",
            ["trading"] = "W4", ["veg_distribution"] = "W4", ["wholesale"] = "W4",
            ["cybersecurity"] = "W6", ["data_center"] = "W6", ["hosting"] = "W6", ["isp"] = "W6", ["saas"] = "W6", ["telecom"] = "W6",
            ["college"] = "W6", ["education_center"] = "W6", ["institute"] = "W6", ["language_center"] = "W6",
            ["nursery"] = "W6", ["online_education"] = "W6", ["school"] = "W6", ["training"] = "W6",
            ["training_center"] = "W6", ["tutoring"] = "W6", ["university"] = "W6",
            ["bakery"] = "W1", ["beverage"] = "W1", ["cafe"] = "W3", ["catering"] = "W3", ["central_bakery"] = "W1",
            ["cloud_kitchen"] = "W3", ["confectionery"] = "W1", ["fast_food"] = "W3", ["food_factory"] = "W1",
            ["food_manufacturing"] = "W1", ["restaurant"] = "W3",
            ["clinic"] = "W2", ["dental"] = "W2", ["dental_lab"] = "W2", ["home_healthcare"] = "W2", ["hospital"] = "W2",
            ["laboratory"] = "W2", ["medical_center"] = "W2", ["medical_devices"] = "W2", ["medical_distribution"] = "W2",
            ["medical_equipment"] = "W2", ["medical_supplies"] = "W2", ["optical"] = "W2", ["pharma_wholesale"] = "W2",
            ["pharmaceutical"] = "W2", ["pharmacy"] = "W2", ["physiotherapy"] = "W2", ["radiology"] = "W2",
            ["veterinary"] = "W2", ["wellness"] = "W2", ["event_management"] = "W2", ["hotel"] = "W2", ["resort"] = "W2",
            ["tour_operator"] = "W2", ["travel_agency"] = "W2",
            ["auto_components"] = "W5", ["automotive"] = "W5", ["chemical"] = "W5", ["garments"] = "W5", ["manufacturing"] = "W5",
            ["metal"] = "W5", ["packaging"] = "W5", ["paper"] = "W5", ["plastic"] = "W5", ["textile"] = "W5",
            ["cold_chain"] = "W5", ["courier"] = "W5", ["delivery"] = "W5", ["freight"] = "W5", ["logistics"] = "W5",
            ["transport"] = "W5", ["trucking"] = "W1", ["warehousing"] = "W5",
            ["architecture"] = "W4", ["construction"] = "W4", ["contractor"] = "W4", ["engineering"] = "W4",
            ["facility_management"] = "W3", ["property_management"] = "W3", ["real_estate"] = "W3", ["real_estate_broker"] = "W3", ["rental"] = "W3",
            ["accounting_firm"] = "W6", ["advertising"] = "W6", ["appliance_repair"] = "W6", ["barbershop"] = "W6",
            ["beauty_salon"] = "W6", ["building_maintenance"] = "W6", ["cleaning"] = "W6", ["consulting"] = "W6",
            ["coworking"] = "W6", ["design_agency"] = "W6", ["electronics_repair"] = "W6", ["elevator_maintenance"] = "W6",
            ["fitness_center"] = "W6", ["general_maintenance"] = "W6", ["gym"] = "W6", ["hvac_maintenance"] = "W6",
            ["industrial_maintenance"] = "W6", ["it_maintenance"] = "W6", ["it_services"] = "W6", ["laundry"] = "W6",
            ["law_firm"] = "W6", ["marketing_agency"] = "W6", ["media"] = "W6", ["mobile_repair"] = "W6", ["phone_service"] = "W6",
            ["photography"] = "W6", ["printing"] = "W6", ["publishing"] = "W6", ["services"] = "W6", ["software_company"] = "W6",
            ["spa"] = "W6", ["subscription"] = "W6", ["translation"] = "W6",
            ["banking_finance"] = "W6", ["finance_engine"] = "W6", ["credit_engine"] = "W6", ["credit_risk"] = "W6",
            ["treasury_alm"] = "W6", ["operational_risk"] = "W6", ["fin_truth"] = "W6",
            ["consumer_finance"] = "W6", ["vehicle_finance"] = "W6", ["mortgage_finance"] = "W6", ["factoring"] = "W6",
            ["sme_retail_finance"] = "W6", ["sme_microfinance"] = "W6", ["leasing_finance"] = "W6",
        };
}
