/*
 * Holds the platform's static catalog of construction sectors, the contract types it can model and
 * a default activity code, and answers lookups against that catalog. Each SectorDef describes one
 * sector: its family, progress and BOQ models, Arabic desk labels and specialties. TryGet and
 * IsKnownSector search the All list by code, and DeskLabelsFor prefers workspace tabs from
 * ConstructionSectorOperationalDepth over the catalog's own labels. ConstructionPlatformCapability
 * reads the Family value to decide whether a sector gets the extra "CST-SECTOR" screen. Two
 * helpers pass activity codes straight through to ConstructionOps and ConstructionActivityFleet.
 */
using LanreRen.Core.Masters;

namespace LanreRen.Core.Construction;

/// <summary>
/// Platform capability: catalog of construction sectors / activities.
///
/// This data describes what exists in the platform and its structural model only
/// (WBS model, BOQ model, sector desk labels, contract types). It does NOT decide
/// which company uses which activity.
/// </summary>
public static class ConstructionSectorCatalog
{
    /// <summary>
    /// Because this is a const, its value is copied into each calling assembly at compile time, so
    /// changing it requires those callers to be rebuilt.
    /// </summary>
    public const string PlatformActivity = "general_contracting";

    /// <summary>
    /// Contract types the platform supports. The platform supports ALL of these
    /// as a capability; every contract still stores its type explicitly.
    /// </summary>
    public static readonly IReadOnlyList<string> ContractTypes = new[]
    {
        "lump_sum", "unit_price", "cost_plus", "design_build", "epc", "epcm", "framework",
        "maintenance", "subcontract", "turnkey", "mixed"
    };

    /// <summary>
    /// In All, the first four values are positional, in the order Code, NameAr, NameEn, Family, and
    /// the rest are named. Record equality compares the two list fields by reference, not by their
    /// contents. Family groups the sectors into "buildings", "infra", "water", "marine", "eme",
    /// "telecom" and "specialty"; public_works sits under "water". ProgressModel and BoqModel are
    /// plain codes that may repeat: water and wastewater share "network_pipeline". Specialties are
    /// not unique across sectors: "towers" appears under both buildings and telecom, and "drainage"
    /// under roads, plumbing and public_works. A specialty code alone therefore does not identify a
    /// sector.
    /// </summary>
    public sealed record SectorDef(
        string Code,
        string NameAr,
        string NameEn,
        string Family,
        string ProgressModel,
        string BoqModel,
        IReadOnlyList<string> DeskLabelsAr,
        IReadOnlyList<string> Specialties);

    /// <summary>
    /// Scans All in order with a case-insensitive match, so "Marine" and "MARINE" both find the
    /// marine sector. The 18 codes are distinct, so FirstOrDefault never has to choose between
    /// entries. A null code matches nothing, because string.Equals returns false when only one
    /// argument is null, and the method then returns null. ConstructionPlatformCapability relies on
    /// this when it passes a null sector code.
    /// </summary>
    public static SectorDef? TryGet(string code) =>
        All.FirstOrDefault(s => string.Equals(s.Code, code, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Returns true for any of the 18 sector codes in any letter case, and false for null, blank or
    /// unlisted codes.
    /// </summary>
    public static bool IsKnownSector(string code) => TryGet(code) is not null;

    /// <summary>
    /// Sector workspace vocabulary: depth pack tabs, else catalog tabs.
    /// </summary>
    public static IReadOnlyList<string> DeskLabelsFor(string sectorCode)
    {
        // The depth pack is consulted first for every code, before the catalog lookup, so a code
        // with no catalog entry can still get tabs from here.
        var depth = ConstructionSectorOperationalDepth.For(sectorCode);
        // A non-empty tab list from the depth pack wins outright, and the catalog labels are used
        // only when that list is empty.
        if (depth.WorkspaceTabsAr.Count > 0)
        {
            // The depth tabs are returned as they are and are not merged with the catalog's labels
            // for the same sector.
            return depth.WorkspaceTabsAr;
        }

        // An unknown code falls back to the first entry in All, which is buildings, so the result
        // is never null. For example, "unknown" with no depth tabs returns the 24 buildings
        // labels. Reordering All would change this default. Label lists in the catalog run from 13
        // to 24 entries, each includes "BOQ", and each ends with the same closing label.
        return TryGet(sectorCode)?.DeskLabelsAr ?? All[0].DeskLabelsAr;
    }

    /// <summary>Explicit construction playbook root — never ambiguous by substring alone.</summary>
    public static bool BelongsToConstructionFamily(string activityCode) =>
        ConstructionOps.IsConstructionActivity(activityCode);

    /// <summary>Operational binding from the activity fleet (workspace + desks).</summary>
    public static ConstructionActivityFleet.ActivityBinding? ResolveActivityBinding(string activityCode) =>
        ConstructionActivityFleet.TryResolve(activityCode);

    /// <summary>
    /// The sector branches. These describe what the platform CAN model —
    /// not which company is allowed to do them.
    /// </summary>
    public static readonly IReadOnlyList<SectorDef> All = new[]
    {
        new SectorDef(
            "buildings", "أعمال المباني", "Buildings", "buildings",
            ProgressModel: "floor_zone_mep",
            BoqModel: "csi_division",
            DeskLabelsAr: new[]
            {
                "لوحة", "المشاريع", "العقود", "BOQ", "WBS", "التخطيط", "الموقع", "يومية",
                "المواد", "العمالة", "المعدات", "باطن", "القياس", "مستخلصات", "تغييرات", "مطالبات",
                "الجودة", "السلامة", "RFI", "مستندات", "تكلفة", "تشطيبات/MEP", "الفوترة", "الإغلاق"
            },
            Specialties: new[] { "residential", "towers", "commercial", "hospitals", "hotels", "industrial", "epc_buildings" }),

        new SectorDef(
            "roads", "الطرق", "Roads", "infra",
            ProgressModel: "station_chainage",
            BoqModel: "road_layers",
            DeskLabelsAr: new[]
            {
                "لوحة الطرق", "المشاريع", "محاذاة", "ترابية", "طبقات", "أسفلت", "تصريف",
                "منشآت", "معدات", "اختبارات", "قياسات", "BOQ", "مستخلصات", "مطالبات",
                "تغييرات", "تكلفة", "تقارير", "الإغلاق"
            },
            Specialties: new[] { "internal_roads", "highways", "pavement", "drainage" }),

        new SectorDef(
            "bridges", "الكباري والجسور", "Bridges", "infra",
            ProgressModel: "span_structure",
            BoqModel: "structure_items",
            DeskLabelsAr: new[]
            {
                "لوحة الكباري", "المشاريع", "بحور", "خرسانة", "معدن", "أنفاق/علوي", "قياسات",
                "BOQ", "مستخلصات", "مطالبات", "تغييرات", "تكلفة", "الجودة", "السلامة", "تقارير", "الإغلاق"
            },
            Specialties: new[] { "concrete_bridge", "steel_bridge", "overpass", "tunnel" }),

        new SectorDef(
            "rail_metro", "السكك والمترو", "Rail & Metro", "infra",
            ProgressModel: "track_km",
            BoqModel: "systems_mep",
            DeskLabelsAr: new[]
            {
                "لوحة السكك", "مسار", "محطات", "إشارات", "كهرباء", "كهروميكانيك", "قياسات",
                "BOQ", "مستخلصات", "تكلفة", "الجودة", "السلامة", "تقارير", "الإغلاق"
            },
            Specialties: new[] { "track", "stations", "signaling", "traction" }),

        new SectorDef(
            "water", "المياه", "Water", "water",
            ProgressModel: "network_pipeline",
            BoqModel: "network_stations",
            DeskLabelsAr: new[]
            {
                "لوحة المياه", "شبكات", "محطات", "ضخ", "معالجة", "خزانات", "حفر", "خطوط",
                "اختبار", "تشغيل", "قياسات", "BOQ", "مستخلصات", "تكلفة", "تقارير", "الإغلاق"
            },
            Specialties: new[] { "treatment_plant", "pumping", "distribution", "tanks" }),

        new SectorDef(
            "wastewater", "الصرف الصحي", "Wastewater", "water",
            ProgressModel: "network_pipeline",
            BoqModel: "sewer_network",
            DeskLabelsAr: new[]
            {
                "لوحة الصرف", "شبكات", "محطات رفع", "معالجة", "طرد", "انحدار", "غرف", "اختبار",
                "قياسات", "BOQ", "مستخلصات", "تكلفة", "تقارير", "الإغلاق"
            },
            Specialties: new[] { "wwtp", "lift_station", "force_main", "gravity_sewer" }),

        new SectorDef(
            "marine", "الأعمال البحرية", "Marine", "marine",
            ProgressModel: "marine_structure",
            BoqModel: "marine_volumes",
            DeskLabelsAr: new[]
            {
                "لوحة بحرية", "أرصفة", "حواجز", "حماية", "معدات بحرية", "قياسات", "BOQ",
                "مستخلصات", "مطالبات", "تكلفة", "السلامة", "تقارير", "الإغلاق"
            },
            Specialties: new[] { "ports", "quays", "breakwaters", "protection" }),

        new SectorDef(
            "dredging", "التكريك والتطهير", "Dredging", "marine",
            ProgressModel: "dredge_volume_depth",
            BoqModel: "dredge_ops",
            DeskLabelsAr: new[]
            {
                "لوحة تكريك", "مناطق", "أعماق", "عمليات", "معدات/سفن", "تربة", "أحجام", "إلقاء",
                "مسح", "قياسات", "BOQ", "مستخلصات", "مطالبات", "تكلفة", "تقارير", "الإغلاق"
            },
            Specialties: new[] { "capital_dredging", "maintenance_dredging", "reclamation" }),

        new SectorDef(
            "electrical", "الأعمال الكهربائية", "Electrical", "eme",
            ProgressModel: "equipment_commission",
            BoqModel: "cable_equipment",
            DeskLabelsAr: new[]
            {
                "لوحة كهرباء", "محطات", "محولات", "كابلات", "نقل", "توزيع", "إنارة", "اختبار",
                "تشغيل", "BOQ", "مستخلصات", "تكلفة", "الجودة", "تقارير", "الإغلاق"
            },
            Specialties: new[] { "lv", "mv", "hv", "substations", "oh_lines" }),

        new SectorDef(
            "electromechanical", "كهروميكانيك", "Electromechanical", "eme",
            ProgressModel: "equipment_commission",
            BoqModel: "equipment_schedule",
            DeskLabelsAr: new[]
            {
                "لوحة كهروميكانيك", "مصاعد", "HVAC", "حريق", "مضخات", "تركيب", "اختبار",
                "تشغيل", "تسليم", "BOQ", "مستخلصات", "تكلفة", "الجودة", "تقارير", "الإغلاق"
            },
            Specialties: new[] { "elevators", "hvac", "firefighting", "pumps", "conveyors" }),

        new SectorDef(
            "telecom", "الاتصالات وتقنية المعلومات", "Telecom & IT", "telecom",
            ProgressModel: "site_install_test",
            BoqModel: "telecom_sites",
            DeskLabelsAr: new[]
            {
                "لوحة اتصالات", "أبراج", "فايبر", "خزائن", "كابلات", "مواقع", "تركيب", "اختبار",
                "قبول", "BOQ", "مستخلصات", "تكلفة", "تقارير", "الإغلاق"
            },
            Specialties: new[] { "towers", "fiber", "structured_cabling", "datacenter", "cctv" }),

        new SectorDef(
            "finishing", "التشطيبات", "Finishing", "specialty",
            ProgressModel: "area_finish",
            BoqModel: "finish_trades",
            DeskLabelsAr: new[]
            {
                "لوحة تشطيبات", "محارة", "دهانات", "أرضيات", "أسقف", "نجارة", "ألومنيوم", "قياسات",
                "BOQ", "مستخلصات", "تكلفة", "الجودة", "تقارير", "الإغلاق"
            },
            Specialties: new[] { "plaster", "paint", "flooring", "ceilings", "joinery", "aluminum" }),

        new SectorDef(
            "insulation", "العزل", "Insulation", "specialty",
            ProgressModel: "area_system",
            BoqModel: "insulation_systems",
            DeskLabelsAr: new[]
            {
                "لوحة عزل", "مائي", "حراري", "كيميائي", "أسطح", "خزانات", "قياسات", "BOQ",
                "مستخلصات", "تكلفة", "الجودة", "تقارير", "الإغلاق"
            },
            Specialties: new[] { "waterproofing", "thermal", "chemical", "tank" }),

        new SectorDef(
            "plumbing", "السباكة", "Plumbing", "specialty",
            ProgressModel: "fixture_test",
            BoqModel: "plumbing_systems",
            DeskLabelsAr: new[]
            {
                "لوحة سباكة", "المشاريع", "تغذية", "صرف", "تركيبات", "اختبارات", "قياسات", "BOQ",
                "مستخلصات", "تكلفة", "الجودة", "تقارير", "الإغلاق"
            },
            Specialties: new[] { "supply", "drainage", "fixtures" }),

        new SectorDef(
            "landscape", "اللاندسكيب", "Landscape", "specialty",
            ProgressModel: "area_plant",
            BoqModel: "hard_softscape",
            DeskLabelsAr: new[]
            {
                "لوحة لاندسكيب", "المشاريع", "ري", "زراعة", "مسطحات", "Hardscape", "إضاءة", "قياسات",
                "BOQ", "مستخلصات", "تكلفة", "تقارير", "الإغلاق"
            },
            Specialties: new[] { "irrigation", "planting", "hardscape" }),

        new SectorDef(
            "piling", "الخوازيق والأساسات العميقة", "Piling", "specialty",
            ProgressModel: "pile_count_depth",
            BoqModel: "piling_ops",
            DeskLabelsAr: new[]
            {
                "لوحة خوازيق", "حفر عميق", "حقن", "ستائر", "قياسات", "اختبارات", "BOQ", "مستخلصات",
                "تكلفة", "الجودة", "السلامة", "تقارير", "الإغلاق"
            },
            Specialties: new[] { "bored_piles", "driven_piles", "diaphragm", "soil_improve" }),

        new SectorDef(
            "soil_improvement", "تحسين التربة", "Soil Improvement", "specialty",
            ProgressModel: "treatment_area",
            BoqModel: "ground_improve",
            DeskLabelsAr: new[]
            {
                "لوحة تحسين تربة", "المشاريع", "حقن", "دمك", "استبدال", "اختبارات", "قياسات", "BOQ",
                "مستخلصات", "تكلفة", "الجودة", "تقارير", "الإغلاق"
            },
            Specialties: new[] { "grouting", "compaction", "replacement" }),

        new SectorDef(
            "public_works", "الأشغال العامة", "Public Works", "water",
            ProgressModel: "earthwork_canal",
            BoqModel: "earth_irrigation",
            DeskLabelsAr: new[]
            {
                "لوحة أشغال عامة", "المشاريع", "ري", "ترع", "تبطين", "حفر ردم", "تصريف", "قياسات",
                "BOQ", "مستخلصات", "تكلفة", "تقارير", "الإغلاق"
            },
            Specialties: new[] { "irrigation", "canals", "earthworks", "drainage" })
    };
}
