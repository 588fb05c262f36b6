/*
 * Decides, from an activity code, its capabilities and its category, whether a branch gets live
 * counter sales and whether it also gets kitchen display and table screens. IsLive first filters
 * through IsQuickSaleEligible, which checks construction, the deny lists, food detection, code
 * substrings and the allowlist. It then requires either a food counter activity or the package.pos
 * capability. HasKitchenDisplay is a separate gate that does not call IsLive, and RequiredScreens
 * uses it to add the kitchen screens to the core set. Codes are resolved through ActivityTaxonomy
 * and compared case-insensitively.
 */
using LanreRen.Core.Activity;
using LanreRen.Core.Bakery;
using LanreRen.Core.Hospitality;
using LanreRen.Core.Masters;

namespace LanreRen.Core.Pos;

/// <summary>Branch capability for live counter sales — custom taxonomy codes require explicit package.pos.</summary>
public static class PosCapability
{
    /// <summary>
    /// Capability that turns on POS for an eligible activity that is not a food counter; matched
    /// case-insensitively in IsLive and HasKitchenDisplay.
    /// </summary>
    public const string Package = "package.pos";
    public const string Placeholder = "pos.placeholder";

    public static bool IsLive(ActivityProfile profile) =>
        IsLive(profile.Code, profile.Capabilities, profile.Category);

    /// <summary>
    /// Eligibility alone is not enough: an allowlisted code such as "retail", or a custom code such
    /// as "pos_kiosk", is live only with package.pos, while "bakery" is live with no capabilities
    /// because it is a food counter activity.
    /// </summary>
    public static bool IsLive(string activityCode, IEnumerable<string> capabilities, string category)
    {
        if (ConstructionOps.IsConstructionActivity(activityCode))
            return false;

        var node = ActivityTaxonomy.Resolve(activityCode);
        if (!IsQuickSaleEligible(node, category))
            return false;

        // Uses the sequence directly when it is already a collection, otherwise copies it to an
        // array; the lookup itself is the case-insensitive LINQ Contains.
        var caps = capabilities as ICollection<string> ?? capabilities.ToArray();
        var hasPackage = caps.Contains(Package, StringComparer.OrdinalIgnoreCase);
        // Non-short-circuit OR: both sides are evaluated, and either one makes the branch live.
        return IsFoodCounterActivity(node, category) | hasPackage;
    }

    /// <summary>
    /// An explicit category overrides the node's own category. Manufacturing-only codes are
    /// rejected before the category check, so "food_factory" with category "food" is still false.
    /// </summary>
    public static bool IsFoodCounterActivity(ActivityNode node, string? category = null)
    {
        if (IsFoodManufacturingOnly(node.Code))
            return false;

        if (string.Equals(category ?? node.Category, "food", StringComparison.OrdinalIgnoreCase))
            return true;

        // restaurant, cafe and coffee match anywhere in the code, so "hotel_restaurant" counts;
        // the other codes must match exactly.
        return node.Code.Contains("restaurant", StringComparison.OrdinalIgnoreCase)
            || node.Code.Contains("cafe", StringComparison.OrdinalIgnoreCase)
            || node.Code.Contains("coffee", StringComparison.OrdinalIgnoreCase)
            || node.Code.Equals("fast_food", StringComparison.OrdinalIgnoreCase)
            || node.Code.Equals("cloud_kitchen", StringComparison.OrdinalIgnoreCase)
            || node.Code.Equals("catering", StringComparison.OrdinalIgnoreCase)
            || node.Code.Equals("bakery", StringComparison.OrdinalIgnoreCase)
            || node.Code.Equals("confectionery", StringComparison.OrdinalIgnoreCase)
            || node.Code.Equals("central_bakery", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsFoodManufacturingOnly(string code) =>
        code.Equals("food_manufacturing", StringComparison.OrdinalIgnoreCase)
        || code.Equals("food_factory", StringComparison.OrdinalIgnoreCase)
        || code.Equals("beverage", StringComparison.OrdinalIgnoreCase);

    public static bool HasKitchenDisplay(ActivityProfile profile) =>
        HasKitchenDisplay(profile.Code, profile.Capabilities, profile.Category);

    /// <summary>KDS station + table-service flags — KDS is optional (quick service may have none).</summary>
    public static bool HasKitchenDisplay(string activityCode, IEnumerable<string> capabilities, string category)
    {
        // Needs package.pos or the caller's category of "food"; the node's own category is not
        // consulted at this step.
        if (!capabilities.Contains(Package, StringComparer.OrdinalIgnoreCase)
            && !string.Equals(category, "food", StringComparison.OrdinalIgnoreCase))
            return false;

        // An activity that HospitalityCapability.IsLive accepts gets the kitchen display without
        // the taxonomy walk below.
        if (HospitalityCapability.IsLive(activityCode, capabilities))
            return true;

        var node = ActivityTaxonomy.Resolve(activityCode);
        return IsRestaurantFoodService(node);
    }

    /// <summary>
    /// Bakery and manufacturing codes are excluded first. A food-category node then qualifies
    /// directly, and any other node qualifies only if "restaurant" is found on its parent chain
    /// before "bakery" or "food_manufacturing".
    /// </summary>
    private static bool IsRestaurantFoodService(ActivityNode node)
    {
        if (string.Equals(node.Code, "bakery", StringComparison.OrdinalIgnoreCase)
            || string.Equals(node.Code, "confectionery", StringComparison.OrdinalIgnoreCase)
            || string.Equals(node.Code, "central_bakery", StringComparison.OrdinalIgnoreCase)
            || string.Equals(node.Code, "food_manufacturing", StringComparison.OrdinalIgnoreCase)
            || string.Equals(node.Code, "food_factory", StringComparison.OrdinalIgnoreCase)
            || string.Equals(node.Code, "beverage", StringComparison.OrdinalIgnoreCase))
            return false;

        if (string.Equals(node.Category, "food", StringComparison.OrdinalIgnoreCase))
            return true;

        // Example: a non-food code whose parent is "restaurant" resolves to that parent on the
        // second pass and returns true; the first pass resolves node.Code again only to read its
        // parent.
        var current = node.Code;
        while (true)
        {
            if (string.Equals(current, "restaurant", StringComparison.OrdinalIgnoreCase))
                return true;
            if (string.Equals(current, "food_manufacturing", StringComparison.OrdinalIgnoreCase)
                || string.Equals(current, "bakery", StringComparison.OrdinalIgnoreCase))
                return false;
            var parent = ActivityTaxonomy.Resolve(current);
            // The walk stops at the taxonomy root, where Parent is blank.
            if (string.IsNullOrWhiteSpace(parent.Parent))
                break;
            current = parent.Parent;
        }

        return false;
    }

    public static IReadOnlyList<string> RequiredScreens(ActivityProfile profile)
    {
        // Builds a new list on each call, so callers cannot alter CoreScreens through it: the
        // three core screens, plus POS-TABLES and POS-KDS when HasKitchenDisplay is true.
        var list = new List<string>(CoreScreens);
        if (HasKitchenDisplay(profile))
            list.AddRange(KitchenScreens);
        return list;
    }

    // Non-hospitality activities with no food/service POS — never touch POS settings, KDS, or tables.
    private static readonly HashSet<string> NonPosDenyList = new(StringComparer.OrdinalIgnoreCase)
    {
        "services", "subscription", "media", "publishing", "consulting", "translation", "photography",
        "it_services", "it_maintenance", "software_company", "accounting_firm", "law_firm",
        "marketing_agency", "advertising", "design_agency", "coworking", "printing",
        "appliance_repair", "electronics_repair", "hvac_maintenance", "industrial_maintenance",
        "general_maintenance", "building_maintenance", "mobile_repair", "phone_service",
        "elevator_maintenance", "cleaning", "gym", "fitness_center", "travel_agency", "tour_operator",
        "event_management", "school", "training", "online_education", "university", "nursery",
        "tutoring", "college", "training_center", "language_center", "institute", "education_center", "ngo", "recycling",
        "association", "foundation", "club", "sports_club", "banking_finance", "leasing_finance",
        "factoring", "sme_microfinance", "consumer_finance", "mortgage_finance", "vehicle_finance",
        "sme_retail_finance", "treasury_alm", "fin_truth", "credit_engine", "finance_engine",
        "credit_risk", "operational_risk", "ecommerce", "marketplace", "d2c", "import", "import_export",
        "distribution", "agent_distribution", "veg_distribution", "produce_distribution",
        "agricultural_distribution", "b2b_commerce", "agent_wholesale", "medical_devices", "pharmaceutical",
        "medical_distribution", "medical_equipment", "medical_supplies", "pharma_wholesale",
        "real_estate", "property_management", "facility_management", "rental", "real_estate_broker",
        "construction", "architecture", "contractor", "engineering", "engineering_consulting", "manufacturing",
        "plastic", "packaging", "automotive", "auto_components", "chemical", "metal", "garments", "textile", "paper",
        "agriculture", "farm", "dairy", "poultry", "livestock", "fish_farm", "apiary", "greenhouse",
        "logistics", "courier", "warehousing", "cold_chain", "delivery", "freight", "transport", "trucking",
        "telecom", "isp", "cybersecurity", "saas", "hosting", "data_center",
        "car_dealer", "auto_dealer", "car_rental", "fleet_maintenance", "body_shop",
    };

    // Explicit quick-sale retail/counter activities (in addition to food + pos.* codes).
    private static readonly HashSet<string> QuickSaleAllowlist = new(StringComparer.OrdinalIgnoreCase)
    {
        "retail", "minimarket", "supermarket", "hypermarket", "grocery", "butchery", "fruit_vegetable", "fish_market",
        "clothing", "apparel_consignment", "shoes", "cosmetics", "mobile", "electronics", "jewelry", "bookstore",
        "gift_shop", "flower_shop", "pet_shop", "furniture", "hardware", "fuel_station", "auto_parts", "general_trading",
        "trading", "wholesale", "building_materials", "steel_trading", "industrial_trading", "agricultural_supply",
        "pharmacy", "optical", "beauty_salon", "barbershop", "spa", "laundry", "car_wash", "auto_service", "tire_service",
        "motorcycle_repair", "hotel", "resort", "restaurant", "cafe", "fast_food", "cloud_kitchen", "catering",
        "bakery", "confectionery", "central_bakery",
    };

    /// <summary>
    /// Checks run in this order and the first match decides: construction, then the deny list and
    /// healthcare codes, then food counter activity, then the pos/restaurant/cafe/coffee
    /// substrings, then QuickSaleAllowlist. Because the deny list comes before the food check,
    /// "dairy" is not eligible even with category "food".
    /// </summary>
    public static bool IsQuickSaleEligible(ActivityNode node, string? category = null)
    {
        if (ConstructionOps.IsConstructionActivity(node.Code))
            return false;

        if (IsExplicitlyNonPosActivity(node.Code))
            return false;

        if (IsFoodCounterActivity(node, category))
            return true;

        var code = node.Code;
        // Custom taxonomy codes containing "pos" anywhere qualify here, for example "pos_kiosk";
        // IsLive still needs package.pos for them unless they are food counter activities.
        if (code.Contains("pos", StringComparison.OrdinalIgnoreCase)
            || code.Contains("restaurant", StringComparison.OrdinalIgnoreCase)
            || code.Contains("cafe", StringComparison.OrdinalIgnoreCase)
            || code.Contains("coffee", StringComparison.OrdinalIgnoreCase))
            return true;

        // Case-insensitive exact match against the retail, service, hotel and food codes in
        // QuickSaleAllowlist.
        return QuickSaleAllowlist.Contains(code);
    }

    /// <summary>
    /// NonPosDenyList plus a fixed set of healthcare codes, all compared ignoring case.
    /// </summary>
    private static bool IsExplicitlyNonPosActivity(string code)
    {
        if (NonPosDenyList.Contains(code))
            return true;

        return code.Equals("clinic", StringComparison.OrdinalIgnoreCase)
            || code.Equals("hospital", StringComparison.OrdinalIgnoreCase)
            || code.Equals("medical_center", StringComparison.OrdinalIgnoreCase)
            || code.Equals("dental", StringComparison.OrdinalIgnoreCase)
            || code.Equals("dental_lab", StringComparison.OrdinalIgnoreCase)
            || code.Equals("radiology", StringComparison.OrdinalIgnoreCase)
            || code.Equals("laboratory", StringComparison.OrdinalIgnoreCase)
            || code.Equals("physiotherapy", StringComparison.OrdinalIgnoreCase)
            || code.Equals("veterinary", StringComparison.OrdinalIgnoreCase)
            || code.Equals("home_healthcare", StringComparison.OrdinalIgnoreCase)
            || code.Equals("wellness", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Core POS-* screens. Table/KDS are optional — quick-service and retail skip them.</summary>
    public static readonly string[] CoreScreens =
    [
        "POS-MAIN", "POS-SHIFT", "POS-SETTINGS",
    ];

    /// <summary>
    /// Added to the core screens only when HasKitchenDisplay is true.
    /// </summary>
    public static readonly string[] KitchenScreens = ["POS-TABLES", "POS-KDS"];

    /// <summary>
    /// Static field initializers run in textual order, so this must stay after CoreScreens and
    /// KitchenScreens or the spreads would read null arrays.
    /// </summary>
    public static readonly string[] Screens = [.. CoreScreens, .. KitchenScreens];
}
