/*
 * Keeps a fixed, case-insensitive catalogue of business activities and answers lookups and
 * compatibility questions over it. Each activity carries a kind, a category, an optional parent
 * code and one of three packs. Input codes pass through Normalize and then one alias step before
 * the catalogue is searched. Resolve falls back to a synthetic node, so callers always get a node,
 * while the TryGet methods report a miss instead. CanAssign decides whether a branch may carry an
 * activity next to the company's one, and CompatibleWith runs it over the whole catalogue. The
 * picker list is the catalogue minus the codes that ActivityNominalMerge reports as legacy-merged;
 * it is built lazily and then cached for the life of the process.
 */
namespace LanreRen.Core.Activity;

public static class ActivityTaxonomy
{
    /// <summary>
    /// A const, so its value is compiled into any assembly that reads it, and changing it here does
    /// not reach those callers until they are rebuilt. Nothing in this class derives it from the
    /// size of Nodes.
    /// </summary>
    public const int OfficialPackCount = 177;

    /// <summary>
    /// Positional shorthand for the ActivityNode constructor so each catalogue row fits on one
    /// line. Live defaults to false, so a row becomes a live pack only when true is passed as the
    /// last argument.
    /// </summary>
    private static ActivityNode N(string code, string nameAr, string nameEn, string kind, string category, string? parent, string pack, bool live = false) => new(code, nameAr, nameEn, kind, category, parent, pack, live);

    /// <summary>
    /// Catalogue keyed by activity code with ordinal case-insensitive matching, so "Retail" and
    /// "retail" hit the same row. Rows use indexer assignment, so a repeated key would silently
    /// replace the earlier row instead of throwing. Parent values name other keys and may point at
    /// rows declared later (food_factory names food_manufacturing), because parents are only
    /// compared as strings and never looked up here. Only services, trading and retail pass live =
    /// true, and every row's pack is one of those three codes.
    /// </summary>
    private static readonly Dictionary<string, ActivityNode> Nodes = new(StringComparer.OrdinalIgnoreCase)
    {
        ["services"] = N("services", "خدمات مهنية", "Professional services", "industry", "services", null, "services", true),
        ["trading"] = N("trading", "تجارة جملة", "Wholesale trading", "industry", "commerce", null, "trading", true),
        ["retail"] = N("retail", "تجارة تجزئة", "Retail", "industry", "commerce", "trading", "retail", true),
        ["wholesale"] = N("wholesale", "جملة", "Wholesale", "model", "commerce", "trading", "trading"),
        ["general_trading"] = N("general_trading", "تجارة عامة", "General trading", "model", "commerce", "trading", "trading"),
        ["industrial_trading"] = N("industrial_trading", "تجارة صناعية", "Industrial trading", "specialization", "commerce", "trading", "trading"),
        ["distribution"] = N("distribution", "توزيع", "Distribution", "model", "commerce", "trading", "trading"),
        ["import"] = N("import", "استيراد وتصدير", "Import / export", "model", "commerce", "trading", "trading"),
        ["import_export"] = N("import_export", "تجارة استيراد وتصدير", "Import export trade", "specialization", "commerce", "import", "trading"),
        ["supermarket"] = N("supermarket", "سوبرماركت", "Supermarket", "specialization", "commerce", "retail", "retail"),
        ["hypermarket"] = N("hypermarket", "هايبرماركت", "Hypermarket", "specialization", "commerce", "retail", "retail"),
        ["minimarket"] = N("minimarket", "ميني ماركت", "Minimarket", "specialization", "commerce", "retail", "retail"),
        ["grocery"] = N("grocery", "بقالة", "Grocery", "specialization", "commerce", "retail", "retail"),
        ["ecommerce"] = N("ecommerce", "تجارة إلكترونية", "E-commerce", "model", "commerce", "retail", "retail"),
        ["marketplace"] = N("marketplace", "سوق إلكتروني", "Marketplace", "model", "commerce", "ecommerce", "retail"),
        ["b2b_commerce"] = N("b2b_commerce", "تجارة أعمال", "B2B commerce", "model", "commerce", "trading", "trading"),
        ["d2c"] = N("d2c", "بيع مباشر للمستهلك", "Direct to consumer", "model", "commerce", "retail", "retail"),
        ["subscription"] = N("subscription", "اشتراك", "Subscription", "model", "services", "services", "services"),
        ["agent_distribution"] = N("agent_distribution", "توزيع وكلاء", "Agent distribution", "model", "commerce", "distribution", "trading"),
        ["agent_wholesale"] = N("agent_wholesale", "جملة وكلاء", "Agent wholesale", "model", "commerce", "trading", "trading"),
        ["veg_distribution"] = N("veg_distribution", "توزيع خضار", "Vegetable distribution", "specialization", "commerce", "distribution", "trading"),
        ["produce_distribution"] = N("produce_distribution", "توزيع خضار وفاكهة", "Produce distribution", "specialization", "commerce", "veg_distribution", "trading"),
        ["agricultural_distribution"] = N("agricultural_distribution", "توزيع زراعي", "Agricultural distribution", "specialization", "commerce", "distribution", "trading"),
        ["steel_trading"] = N("steel_trading", "تجارة صلب", "Steel trading", "specialization", "commerce", "trading", "trading"),
        ["building_materials"] = N("building_materials", "مواد بناء", "Building materials", "specialization", "commerce", "trading", "trading"),
        ["electronics"] = N("electronics", "إلكترونيات", "Electronics", "specialization", "commerce", "retail", "retail"),
        ["mobile"] = N("mobile", "محمول", "Mobile phones", "specialization", "commerce", "retail", "retail"),
        ["hardware"] = N("hardware", "أدوات ومعدات", "Hardware", "specialization", "commerce", "retail", "retail"),
        ["clothing"] = N("clothing", "ملابس", "Clothing", "specialization", "commerce", "retail", "retail"),
        ["apparel_consignment"] = N("apparel_consignment", "ملابس أمانة", "Apparel consignment", "specialization", "commerce", "clothing", "retail"),
        ["clothing_consignment"] = N("clothing_consignment", "أمانة ملابس", "Clothing consignment", "specialization", "commerce", "apparel_consignment", "retail"),
        ["shoes"] = N("shoes", "أحذية", "Shoes", "specialization", "commerce", "retail", "retail"),
        ["furniture"] = N("furniture", "أثاث", "Furniture", "specialization", "commerce", "retail", "retail"),
        ["cosmetics"] = N("cosmetics", "مستحضرات تجميل", "Cosmetics", "specialization", "commerce", "retail", "retail"),
        ["jewelry"] = N("jewelry", "مجوهرات", "Jewelry", "specialization", "commerce", "retail", "retail"),
        ["bookstore"] = N("bookstore", "مكتبة", "Bookstore", "specialization", "commerce", "retail", "retail"),
        ["auto_parts"] = N("auto_parts", "قطع غيار", "Auto parts", "specialization", "commerce", "retail", "retail"),
        ["pet_shop"] = N("pet_shop", "مستلزمات حيوانات", "Pet shop", "specialization", "commerce", "retail", "retail"),
        ["flower_shop"] = N("flower_shop", "محل ورد", "Flower shop", "specialization", "commerce", "retail", "retail"),
        ["gift_shop"] = N("gift_shop", "هدايا", "Gift shop", "specialization", "commerce", "retail", "retail"),
        ["fuel_station"] = N("fuel_station", "محطة وقود", "Fuel station", "specialization", "commerce", "retail", "retail"),
        ["car_dealer"] = N("car_dealer", "معرض سيارات", "Car dealer", "specialization", "commerce", "retail", "retail"),
        ["butchery"] = N("butchery", "جزارة", "Butchery", "specialization", "commerce", "retail", "retail"),
        ["fish_market"] = N("fish_market", "سوق سمك", "Fish market", "specialization", "commerce", "retail", "retail"),
        ["fruit_vegetable"] = N("fruit_vegetable", "خضار وفاكهة", "Fruit and vegetable", "specialization", "commerce", "retail", "retail"),
        ["restaurant"] = N("restaurant", "مطعم", "Restaurant", "industry", "food", null, "retail"),
        ["fast_food"] = N("fast_food", "وجبات سريعة", "Fast food", "specialization", "food", "restaurant", "retail"),
        ["cafe"] = N("cafe", "مقهى", "Cafe", "specialization", "food", "restaurant", "retail"),
        ["catering"] = N("catering", "تموين", "Catering", "specialization", "food", "restaurant", "retail"),
        ["cloud_kitchen"] = N("cloud_kitchen", "مطبخ سحابي", "Cloud kitchen", "specialization", "food", "restaurant", "retail"),
        ["bakery"] = N("bakery", "مخبز", "Bakery", "specialization", "food", "restaurant", "retail"),
        ["confectionery"] = N("confectionery", "حلويات", "Confectionery", "specialization", "food", "bakery", "retail"),
        ["central_bakery"] = N("central_bakery", "مخبز مركزي", "Central bakery", "specialization", "food", "bakery", "retail"),
        ["food_factory"] = N("food_factory", "مصنع أغذية", "Food factory", "specialization", "food", "food_manufacturing", "trading"),
        ["food_manufacturing"] = N("food_manufacturing", "تصنيع أغذية", "Food manufacturing", "industry", "food", null, "trading"),
        ["beverage"] = N("beverage", "مشروبات", "Beverage", "specialization", "food", "food_manufacturing", "trading"),
        ["pharmacy"] = N("pharmacy", "صيدلية", "Pharmacy", "specialization", "health", null, "retail"),
        ["pharma_wholesale"] = N("pharma_wholesale", "جملة أدوية", "Pharma wholesale", "model", "health", "pharmacy", "trading"),
        ["clinic"] = N("clinic", "عيادة", "Clinic", "specialization", "health", null, "services"),
        ["medical_center"] = N("medical_center", "مركز طبي", "Medical center", "specialization", "health", "clinic", "services"),
        ["hospital"] = N("hospital", "مستشفى", "Hospital", "specialization", "health", "clinic", "services"),
        ["dental"] = N("dental", "أسنان", "Dental", "specialization", "health", "clinic", "services"),
        ["physiotherapy"] = N("physiotherapy", "علاج طبيعي", "Physiotherapy", "specialization", "health", "clinic", "services"),
        ["veterinary"] = N("veterinary", "بيطرة", "Veterinary", "specialization", "health", "clinic", "services"),
        ["laboratory"] = N("laboratory", "مختبر", "Laboratory", "specialization", "health", "clinic", "services"),
        ["radiology"] = N("radiology", "أشعة", "Radiology", "specialization", "health", "clinic", "services"),
        ["optical"] = N("optical", "بصريات", "Optical", "specialization", "health", "pharmacy", "retail"),
        ["dental_lab"] = N("dental_lab", "معمل أسنان", "Dental lab", "specialization", "health", "dental", "services"),
        ["home_healthcare"] = N("home_healthcare", "رعاية منزلية", "Home healthcare", "specialization", "health", "clinic", "services"),
        ["medical_supplies"] = N("medical_supplies", "مستلزمات طبية", "Medical supplies", "specialization", "health", "medical_distribution", "trading"),
        ["medical_equipment"] = N("medical_equipment", "أجهزة طبية", "Medical equipment", "specialization", "health", "medical_distribution", "trading"),
        ["medical_distribution"] = N("medical_distribution", "توزيع طبي", "Medical distribution", "model", "health", "pharmacy", "trading"),
        ["pharmaceutical"] = N("pharmaceutical", "تصنيع دوائي", "Pharmaceutical", "specialization", "health", "manufacturing", "trading"),
        ["medical_devices"] = N("medical_devices", "أجهزة طبية مصنعة", "Medical devices", "specialization", "health", "manufacturing", "trading"),
        ["wellness"] = N("wellness", "عافية", "Wellness", "specialization", "health", "clinic", "services"),
        ["hotel"] = N("hotel", "فندق", "Hotel", "industry", "hospitality", null, "services"),
        ["resort"] = N("resort", "منتجع", "Resort", "specialization", "hospitality", "hotel", "services"),
        ["travel_agency"] = N("travel_agency", "وكالة سفر", "Travel agency", "specialization", "hospitality", "hotel", "services"),
        ["tour_operator"] = N("tour_operator", "منظم رحلات", "Tour operator", "specialization", "hospitality", "travel_agency", "services"),
        ["event_management"] = N("event_management", "تنظيم فعاليات", "Event management", "specialization", "hospitality", "hotel", "services"),
        ["school"] = N("school", "مدرسة", "School", "industry", "education", null, "services"),
        ["university"] = N("university", "جامعة", "University", "specialization", "education", "school", "services"),
        ["college"] = N("college", "كلية", "College", "specialization", "education", "school", "services"),
        ["nursery"] = N("nursery", "حضانة", "Nursery", "specialization", "education", "school", "services"),
        ["institute"] = N("institute", "معهد", "Institute", "specialization", "education", "school", "services"),
        ["education_center"] = N("education_center", "مركز تعليمي", "Education center", "specialization", "education", "institute", "services"),
        ["training_center"] = N("training_center", "مركز تدريب", "Training center", "specialization", "education", "school", "services"),
        ["language_center"] = N("language_center", "مركز لغات", "Language center", "specialization", "education", "school", "services"),
        ["tutoring"] = N("tutoring", "دروس خصوصية", "Tutoring", "specialization", "education", "school", "services"),
        ["online_education"] = N("online_education", "تعليم عن بعد", "Online education", "specialization", "education", "school", "services"),
        ["training"] = N("training", "تدريب", "Training", "specialization", "education", "school", "services"),
        ["manufacturing"] = N("manufacturing", "تصنيع", "Manufacturing", "industry", "industry", null, "trading"),
        ["textile"] = N("textile", "نسيج", "Textile", "specialization", "industry", "manufacturing", "trading"),
        ["garments"] = N("garments", "ملابس جاهزة", "Garments", "specialization", "industry", "manufacturing", "trading"),
        ["plastic"] = N("plastic", "بلاستيك", "Plastic", "specialization", "industry", "manufacturing", "trading"),
        ["chemical"] = N("chemical", "كيماويات", "Chemical", "specialization", "industry", "manufacturing", "trading"),
        ["metal"] = N("metal", "معادن", "Metal", "specialization", "industry", "manufacturing", "trading"),
        ["paper"] = N("paper", "ورق", "Paper", "specialization", "industry", "manufacturing", "trading"),
        ["packaging"] = N("packaging", "تعبئة وتغليف", "Packaging", "specialization", "industry", "manufacturing", "trading"),
        ["automotive"] = N("automotive", "سيارات مصنعة", "Automotive", "specialization", "industry", "manufacturing", "trading"),
        ["auto_components"] = N("auto_components", "مكونات سيارات", "Auto components", "specialization", "industry", "automotive", "trading"),
        ["agriculture"] = N("agriculture", "زراعة", "Agriculture", "industry", "agriculture", null, "trading"),
        ["farm"] = N("farm", "مزرعة", "Farm", "specialization", "agriculture", "agriculture", "trading"),
        ["greenhouse"] = N("greenhouse", "صوبة", "Greenhouse", "specialization", "agriculture", "farm", "trading"),
        ["poultry"] = N("poultry", "دواجن", "Poultry", "specialization", "agriculture", "farm", "trading"),
        ["livestock"] = N("livestock", "ماشية", "Livestock", "specialization", "agriculture", "farm", "trading"),
        ["fish_farm"] = N("fish_farm", "مزرعة سمك", "Fish farm", "specialization", "agriculture", "farm", "trading"),
        ["dairy"] = N("dairy", "ألبان", "Dairy", "specialization", "agriculture", "farm", "trading"),
        ["apiary"] = N("apiary", "مناحل", "Apiary", "specialization", "agriculture", "farm", "trading"),
        ["agricultural_supply"] = N("agricultural_supply", "مستلزمات زراعية", "Agricultural supply", "specialization", "agriculture", "agriculture", "trading"),
        ["auto_service"] = N("auto_service", "خدمة سيارات", "Auto service", "industry", "automotive", null, "services"),
        ["body_shop"] = N("body_shop", "سمكرة", "Body shop", "specialization", "automotive", "auto_service", "services"),
        ["tire_service"] = N("tire_service", "إطارات", "Tire service", "specialization", "automotive", "auto_service", "services"),
        ["motorcycle_repair"] = N("motorcycle_repair", "إصلاح دراجات", "Motorcycle repair", "specialization", "automotive", "auto_service", "services"),
        ["car_wash"] = N("car_wash", "غسيل سيارات", "Car wash", "specialization", "automotive", "auto_service", "services"),
        ["car_rental"] = N("car_rental", "تأجير سيارات", "Car rental", "specialization", "automotive", "auto_service", "services"),
        ["fleet_maintenance"] = N("fleet_maintenance", "صيانة أسطول", "Fleet maintenance", "specialization", "automotive", "auto_service", "services"),
        ["consulting"] = N("consulting", "استشارات", "Consulting", "specialization", "services", "services", "services"),
        ["accounting_firm"] = N("accounting_firm", "مكتب محاسبة", "Accounting firm", "specialization", "services", "services", "services"),
        ["law_firm"] = N("law_firm", "مكتب محاماة", "Law firm", "specialization", "services", "services", "services"),
        ["marketing_agency"] = N("marketing_agency", "وكالة تسويق", "Marketing agency", "specialization", "services", "services", "services"),
        ["software_company"] = N("software_company", "شركة برمجيات", "Software company", "specialization", "services", "services", "services"),
        ["it_services"] = N("it_services", "خدمات تقنية", "IT services", "specialization", "services", "services", "services"),
        ["design_agency"] = N("design_agency", "وكالة تصميم", "Design agency", "specialization", "services", "services", "services"),
        ["advertising"] = N("advertising", "إعلان", "Advertising", "specialization", "services", "marketing_agency", "services"),
        ["translation"] = N("translation", "ترجمة", "Translation", "specialization", "services", "services", "services"),
        ["mobile_repair"] = N("mobile_repair", "صيانة محمول", "Mobile repair", "specialization", "services", "services", "services"),
        ["phone_service"] = N("phone_service", "خدمة هاتف", "Phone service", "specialization", "services", "mobile_repair", "services"),
        ["electronics_repair"] = N("electronics_repair", "صيانة إلكترونيات", "Electronics repair", "specialization", "services", "services", "services"),
        ["appliance_repair"] = N("appliance_repair", "صيانة أجهزة", "Appliance repair", "specialization", "services", "services", "services"),
        ["hvac_maintenance"] = N("hvac_maintenance", "صيانة تكييف", "HVAC maintenance", "specialization", "services", "services", "services"),
        ["elevator_maintenance"] = N("elevator_maintenance", "صيانة مصاعد", "Elevator maintenance", "specialization", "services", "services", "services"),
        ["industrial_maintenance"] = N("industrial_maintenance", "صيانة صناعية", "Industrial maintenance", "specialization", "services", "services", "services"),
        ["it_maintenance"] = N("it_maintenance", "صيانة تقنية", "IT maintenance", "specialization", "services", "it_services", "services"),
        ["building_maintenance"] = N("building_maintenance", "صيانة مباني", "Building maintenance", "specialization", "services", "services", "services"),
        ["general_maintenance"] = N("general_maintenance", "صيانة عامة", "General maintenance", "specialization", "services", "services", "services"),
        ["beauty_salon"] = N("beauty_salon", "صالون تجميل", "Beauty salon", "specialization", "services", "services", "services"),
        ["barbershop"] = N("barbershop", "حلاقة", "Barbershop", "specialization", "services", "beauty_salon", "services"),
        ["spa"] = N("spa", "سبا", "Spa", "specialization", "services", "beauty_salon", "services"),
        ["gym"] = N("gym", "نادي رياضي", "Gym", "specialization", "services", "services", "services"),
        ["fitness_center"] = N("fitness_center", "مركز لياقة", "Fitness center", "specialization", "services", "gym", "services"),
        ["laundry"] = N("laundry", "مغسلة", "Laundry", "specialization", "services", "services", "services"),
        ["cleaning"] = N("cleaning", "نظافة", "Cleaning", "specialization", "services", "services", "services"),
        ["printing"] = N("printing", "طباعة", "Printing", "specialization", "services", "services", "services"),
        ["photography"] = N("photography", "تصوير", "Photography", "specialization", "services", "services", "services"),
        ["media"] = N("media", "إعلام", "Media", "specialization", "services", "services", "services"),
        ["publishing"] = N("publishing", "نشر", "Publishing", "specialization", "services", "media", "services"),
        ["coworking"] = N("coworking", "مساحات عمل", "Coworking", "specialization", "services", "services", "services"),
        ["real_estate"] = N("real_estate", "عقارات", "Real estate", "industry", "realestate", null, "services"),
        ["property_management"] = N("property_management", "إدارة أملاك", "Property management", "specialization", "realestate", "real_estate", "services"),
        ["rental"] = N("rental", "تأجير", "Rental", "specialization", "realestate", "real_estate", "services"),
        ["real_estate_broker"] = N("real_estate_broker", "وساطة عقارية", "Real estate broker", "specialization", "realestate", "real_estate", "services"),
        ["construction"] = N("construction", "مقاولات", "Construction", "industry", "realestate", null, "trading"),
        ["contractor"] = N("contractor", "مقاول", "Contractor", "specialization", "realestate", "construction", "trading"),
        ["engineering"] = N("engineering", "هندسة", "Engineering", "specialization", "realestate", "construction", "services"),
        ["architecture"] = N("architecture", "عمارة", "Architecture", "specialization", "realestate", "construction", "services"),
        ["facility_management"] = N("facility_management", "إدارة منشآت", "Facility management", "specialization", "realestate", "property_management", "services"),
        ["logistics"] = N("logistics", "خدمات لوجستية", "Logistics", "industry", "logistics", null, "trading"),
        ["transport"] = N("transport", "نقل", "Transport", "specialization", "logistics", "logistics", "trading"),
        ["courier"] = N("courier", "بريد سريع", "Courier", "specialization", "logistics", "logistics", "services"),
        ["delivery"] = N("delivery", "توصيل", "Delivery", "specialization", "logistics", "logistics", "services"),
        ["trucking"] = N("trucking", "نقل ثقيل", "Trucking", "specialization", "logistics", "transport", "trading"),
        ["freight"] = N("freight", "شحن", "Freight", "specialization", "logistics", "logistics", "trading"),
        ["warehousing"] = N("warehousing", "تخزين", "Warehousing", "specialization", "logistics", "logistics", "trading"),
        ["cold_chain"] = N("cold_chain", "سلسلة تبريد", "Cold chain", "specialization", "logistics", "warehousing", "trading"),
        ["telecom"] = N("telecom", "اتصالات", "Telecom", "industry", "digital", null, "services"),
        ["isp"] = N("isp", "مزود إنترنت", "Internet service provider", "specialization", "digital", "telecom", "services"),
        ["saas"] = N("saas", "برمجيات خدمة", "SaaS", "specialization", "digital", "software_company", "services"),
        ["hosting"] = N("hosting", "استضافة", "Hosting", "specialization", "digital", "saas", "services"),
        ["data_center"] = N("data_center", "مركز بيانات", "Data center", "specialization", "digital", "hosting", "services"),
        ["cybersecurity"] = N("cybersecurity", "أمن سيبراني", "Cybersecurity", "specialization", "digital", "it_services", "services"),
        ["ngo"] = N("ngo", "منظمة غير ربحية", "NGO", "industry", "civic", null, "services"),
        ["foundation"] = N("foundation", "مؤسسة", "Foundation", "specialization", "civic", "ngo", "services"),
        ["association"] = N("association", "جمعية", "Association", "specialization", "civic", "ngo", "services"),
        ["club"] = N("club", "نادي", "Club", "specialization", "civic", "ngo", "services"),
        ["sports_club"] = N("sports_club", "نادي رياضي أهلي", "Sports club", "specialization", "civic", "club", "services"),
        ["recycling"] = N("recycling", "تدوير", "Recycling", "specialization", "civic", "ngo", "trading"),
    };

    /// <summary>
    /// Alternative spellings mapped to a catalogue code, case-insensitively. Lookups apply this
    /// table exactly once, so a target must itself be a catalogue key; all three shown lead to
    /// services. Keys are matched after Normalize, so they are written lowercase with underscores.
    /// </summary>
    private static readonly Dictionary<string, string> Aliases = new(StringComparer.OrdinalIgnoreCase)
    {
        ["core"] = "services",
        ["service"] = "services",
        ["professional_services"] = "services"
    };

    /// <summary>
    /// Hands out the dictionary's own value collection rather than a sorted list, so the order is
    /// whatever the dictionary enumerates.
    /// </summary>
    public static IReadOnlyCollection<ActivityNode> All() => Nodes.Values;
    /// <summary>
    /// Returns the alias dictionary itself, typed as read-only through the interface.
    /// </summary>
    public static IReadOnlyDictionary<string, string> AliasMap() => Aliases;
    /// <summary>
    /// Never returns null: a code with no catalogue row yields a new synthetic node on every call.
    /// </summary>
    public static ActivityNode Resolve(string? industryCode)
    {
        // Normalizing first means case, hyphens and surrounding spaces never cause a miss.
        var key = Normalize(industryCode);
        // A null or blank code defaults to services, so an unset company activity behaves as the
        // services pack in CanAssign and CompatibleWith.
        if (key.Length == 0) key = "services";
        // One alias hop: "Core" normalizes to core, maps to services and returns the services row.
        var canonical = Aliases.TryGetValue(key, out var alias) ? alias : key;
        // A miss builds a synthetic node whose code and both names are the normalized key, with
        // category general, no parent, pack services and LivePack false; "Pet-Store" gives a node
        // coded pet_store. No catalogue row uses category general, so any two unknown codes share
        // a category and CanAssign accepts them together.
        return Nodes.TryGetValue(canonical, out var node) ? node : new ActivityNode(key, key, key, "specialization", "general", null, "services", false);
    }

    /// <summary>
    /// Checks run in order and the first match passes: same resolved code, same category, branch's
    /// parent is the company code, company's parent is the branch code, both live packs. Only
    /// direct parent links count, not grandparents. Both codes go through Resolve, so unknown codes
    /// take part as synthetic nodes.
    /// </summary>
    public static LanreRen.BuildingBlocks.Result CanAssign(string? companyActivity, string? branchActivity)
    {
        // A null or whitespace branch activity passes at once, before the company code is even
        // resolved.
        if (string.IsNullOrWhiteSpace(branchActivity)) return LanreRen.BuildingBlocks.Result.Ok();
        // A null or blank company code resolves to services, so the branch is then checked against
        // the services row.
        var main = Resolve(companyActivity);
        var branch = Resolve(branchActivity);
        // Compares codes after resolution, so company "core" with branch "services" passes here,
        // as do "Pet-Store" and "pet_store" as two spellings of the same unknown code.
        if (string.Equals(main.Code, branch.Code, StringComparison.OrdinalIgnoreCase)) return LanreRen.BuildingBlocks.Result.Ok();
        // Covers pairs within one category, such as company restaurant with branch cafe, which are
        // both food.
        if (string.Equals(main.Category, branch.Category, StringComparison.OrdinalIgnoreCase)) return LanreRen.BuildingBlocks.Result.Ok();
        // Crosses categories through direct parentage: company manufacturing (industry) with
        // branch pharmaceutical (health, parent manufacturing) passes here.
        if (string.Equals(branch.Parent, main.Code, StringComparison.OrdinalIgnoreCase)) return LanreRen.BuildingBlocks.Result.Ok();
        // The reverse direction: company saas (digital) with branch software_company (services)
        // passes because saas names software_company as its parent.
        if (string.Equals(main.Parent, branch.Code, StringComparison.OrdinalIgnoreCase)) return LanreRen.BuildingBlocks.Result.Ok();
        // Only services, trading and retail are live, so any pairing of those three passes even
        // across categories, such as company trading (commerce) with branch services.
        if (main.LivePack && branch.LivePack) return LanreRen.BuildingBlocks.Result.Ok();
        // Example failure: company retail (commerce, parent trading) with branch cafe (food,
        // parent restaurant, not live) matches none of the rules above.
        return LanreRen.BuildingBlocks.Result.Fail("VALIDATION", "Branch activity is not compatible with the company activity.");
    }

    public static IReadOnlyList<ActivityNode> CompatibleWith(string? companyActivity)
    {
        // Resolved once so that an aliased, blank or unknown company code is tested by its
        // resulting code. CanAssign resolves main.Code again, which lands on the same node because
        // Normalize gives the same key when applied twice.
        var main = Resolve(companyActivity);
        // Every catalogue code is non-blank, so CanAssign's blank-branch shortcut never fires
        // here, and a catalogued company's own node is always in the result. Sorting is by
        // category, then English name, using the default string comparer, which is
        // culture-sensitive. ToArray takes a snapshot.
        return Nodes.Values
            .Where(node => CanAssign(main.Code, node.Code).IsSuccess)
            .OrderBy(node => node.Category)
            .ThenBy(node => node.NameEn)
            .ToArray();
    }

    /// <summary>
    /// Trims, lowercases with the invariant culture and turns each '-' into '_', so "  Auto-Parts "
    /// becomes auto_parts. Inner spaces are kept. Null or whitespace gives the empty string, which
    /// matches no catalogue or alias key.
    /// </summary>
    public static string Normalize(string? industryCode) => string.IsNullOrWhiteSpace(industryCode)
        ? string.Empty
        : industryCode.Trim().ToLowerInvariant().Replace('-', '_');

    /// <summary>
    /// True when the code, after Normalize and one alias step, names a catalogued node. Unknown
    /// codes, which Resolve turns into synthetic nodes, are not official.
    /// </summary>
    public static bool IsOfficial(string? industryCode) => TryGetOfficial(industryCode, out _);

    /// <summary>
    /// Like Resolve, but only for catalogued nodes: an alias leads to its target node, and an
    /// unknown or blank code returns false with a null node.
    /// </summary>
    public static bool TryGetOfficial(string? industryCode, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out ActivityNode? node)
    {
        // Unlike Resolve, a blank code is not defaulted to services: it stays empty and the length
        // check below returns false.
        var key = Normalize(industryCode);
        var canonical = Aliases.TryGetValue(key, out var alias) ? alias : key;
        // Assigned first because the short-circuit below can skip TryGetValue, which would
        // otherwise be the only assignment of the out parameter.
        node = null;
        return canonical.Length > 0 && Nodes.TryGetValue(canonical, out node);
    }

    /// <summary>
    /// The node whose code is exactly this one (ignoring case and outer spaces); aliases are not
    /// followed and '-' is not turned into '_'.
    /// </summary>
    public static bool TryGetOfficialExact(string? industryCode, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out ActivityNode? node)
    {
        // Cleared before the short-circuit for the same reason as in TryGetOfficial.
        node = null;
        // The dictionary's comparer supplies the case-insensitivity, so "Retail" matches but
        // "auto-parts" and the alias "core" do not.
        return !string.IsNullOrWhiteSpace(industryCode) && Nodes.TryGetValue(industryCode.Trim(), out node);
    }

    /// <summary>
    /// True for a code that is only an alias key (core, service, …): such codes open through a
    /// link but are never offered as their own choice.
    /// </summary>
    public static bool IsAliasSourceCode(string? industryCode)
    {
        // Normalized like the other lookups, so "Professional-Services" counts as an alias code.
        var key = Normalize(industryCode);
        // The Nodes check stops a code that is both an alias key and a catalogue row from being
        // treated as alias-only. None of the three shown aliases is a row, so each of them returns
        // true.
        return key.Length > 0 && Aliases.ContainsKey(key) && !Nodes.ContainsKey(key);
    }

    /// <summary>
    /// Activities offered in the picker: every catalogued node except the legacy codes that
    /// ActivityNominalMerge folds into another lane, in catalogue order.
    /// </summary>
    public static IReadOnlyList<ActivityNode> ForActivityPicker() => PickerNodes.Value;

    /// <summary>Number of activities the picker offers.</summary>
    public static int PickerVisibleCount => PickerNodes.Value.Count;

    /// <summary>
    /// True when the code, resolved like Resolve, is one of the picker activities.
    /// </summary>
    public static bool IsSupportedPickerCode(string? industryCode)
    {
        // Hyphenated spellings and aliases are accepted because TryGetOfficial normalizes and
        // follows one alias, so "core" is tested as services.
        if (!TryGetOfficial(industryCode, out var node))
            return false;
        // Scans the cached picker list in order and compares codes. A catalogued code that was
        // filtered out as legacy-merged returns false here, even though IsOfficial returns true
        // for it.
        return PickerNodes.Value.Any(n => string.Equals(n.Code, node.Code, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The list is built on the first call to ForActivityPicker, PickerVisibleCount or
    /// IsSupportedPickerCode and then reused, so the IsLegacyMergedCode answers are fixed from that
    /// moment. Lazy's default mode runs the factory only once, even under concurrent first calls,
    /// and caches any exception it throws so later reads rethrow it. Rows keep the dictionary's
    /// enumeration order. The array is a separate copy, so callers cannot change the catalogue
    /// through it.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<ActivityNode>> PickerNodes = new(() =>
        Nodes.Values.Where(n => !ActivityNominalMerge.IsLegacyMergedCode(n.Code)).ToArray());
}
