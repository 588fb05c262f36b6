/*
 * Turns the construction sector catalog into a three-level activity tree: a general contracting
 * root, one node per sector, and one node per specialty within each sector. It also parses
 * activity codes back into sector and specialty bindings and builds the desk tabs each activity
 * screen shows. Sector codes are the prefix plus the lowercased sector code, and specialty codes
 * add an underscore and the lowercased specialty. TryResolve reverses that encoding by testing
 * sectors longest code first. Specialty labels come from LabelFor. OperationalDesksFor picks a
 * desk set for engineering consulting, the whole fleet, a specialty, a sector, or any other code.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Construction;

/// <summary>
/// Activity Fleet — كل نشاط مقاولات = فورمة واحدة بقطاعه وتخصصه.
/// نشاط عام كبير (general_contracting) له لوحة تحكم شاملة لكل القطاعات والتخصصات.
/// </summary>
public static class ConstructionActivityFleet
{
    /// <summary>
    /// Root of the tree built by BuildNodes, and the only code that EncompassesEntireFleet accepts
    /// after normalization.
    /// </summary>
    public const string GeneralContractingCode = "general_contracting";
    /// <summary>استشارات هندسية — نشاط منفصل عن المقاولات العامة (مكاتب استشارية).</summary>
    public const string EngineeringConsultingCode = "engineering_consulting";
    /// <summary>
    /// Prefix on every sector and specialty code that SectorActivityCode and SpecialtyActivityCode
    /// build; apart from the umbrella and consulting codes, TryResolve rejects any code without it.
    /// </summary>
    public const string ActivityPrefix = "cst_";

    // تسميات التخصصات — عربي/إنجليزي
    private static readonly Dictionary<string, (string Ar, string En)> SpecialtyLabels = new(StringComparer.OrdinalIgnoreCase)
    {
        ["residential"] = ("سكني", "Residential"),
        ["buildings:towers"] = ("أبراج", "Towers"),
        ["commercial"] = ("تجاري/إداري", "Commercial"),
        ["hospitals"] = ("مستشفيات", "Hospitals"),
        ["hotels"] = ("فنادق", "Hotels"),
        ["industrial"] = ("صناعي", "Industrial"),
        ["epc_buildings"] = ("EPC مباني", "EPC buildings"),
        ["internal_roads"] = ("طرق داخلية", "Internal roads"),
        ["highways"] = ("طرق سريعة", "Highways"),
        ["pavement"] = ("رصف/أسفلت", "Pavement"),
        ["roads:drainage"] = ("تصريف طرق", "Road drainage"),
        ["concrete_bridge"] = ("كباري خرسانية", "Concrete bridge"),
        ["steel_bridge"] = ("كباري معدنية", "Steel bridge"),
        ["overpass"] = ("كباري علوية", "Overpass"),
        ["tunnel"] = ("أنفاق", "Tunnel"),
        ["track"] = ("مسار", "Track"),
        ["stations"] = ("محطات", "Stations"),
        ["signaling"] = ("إشارات", "Signaling"),
        ["traction"] = ("جر كهربائي", "Traction"),
        ["treatment_plant"] = ("محطة تنقية", "Treatment plant"),
        ["pumping"] = ("ضخ/رفع", "Pumping"),
        ["water:distribution"] = ("شبكات توزيع مياه", "Water distribution"),
        ["tanks"] = ("خزانات", "Tanks"),
        ["wwtp"] = ("محطة معالجة", "WWTP"),
        ["lift_station"] = ("محطة رفع", "Lift station"),
        ["force_main"] = ("خط طرد", "Force main"),
        ["gravity_sewer"] = ("انحدار", "Gravity sewer"),
        ["ports"] = ("موانئ", "Ports"),
        ["quays"] = ("أرصفة", "Quays"),
        ["breakwaters"] = ("حواجز أمواج", "Breakwaters"),
        ["protection"] = ("حماية شاطئية", "Protection"),
        ["capital_dredging"] = ("تكريك رأسمالي", "Capital dredging"),
        ["maintenance_dredging"] = ("تكريك صيانة", "Maintenance dredging"),
        ["reclamation"] = ("ردم بحري", "Reclamation"),
        ["lv"] = ("جهد منخفض", "LV"),
        ["mv"] = ("جهد متوسط", "MV"),
        ["hv"] = ("جهد عالي", "HV"),
        ["substations"] = ("محطات محولات", "Substations"),
        ["oh_lines"] = ("خطوط هوائية", "OH lines"),
        ["elevators"] = ("مصاعد", "Elevators"),
        ["hvac"] = ("تكييف/HVAC", "HVAC"),
        ["firefighting"] = ("مكافحة حريق", "Firefighting"),
        ["pumps"] = ("مضخات", "Pumps"),
        ["conveyors"] = ("سيور ناقلة", "Conveyors"),
        ["telecom:towers"] = ("أبراج اتصالات", "Telecom towers"),
        ["fiber"] = ("فايبر", "Fiber"),
        ["structured_cabling"] = ("كابلات هيكلية", "Structured cabling"),
        ["datacenter"] = ("مركز بيانات", "Data center"),
        ["cctv"] = ("كاميرات/CCTV", "CCTV"),
        ["plaster"] = ("محارة", "Plaster"),
        ["paint"] = ("دهانات", "Paint"),
        ["flooring"] = ("أرضيات", "Flooring"),
        ["ceilings"] = ("أسقف", "Ceilings"),
        ["joinery"] = ("نجارة", "Joinery"),
        ["aluminum"] = ("ألومنيوم", "Aluminum"),
        ["waterproofing"] = ("عزل مائي", "Waterproofing"),
        ["thermal"] = ("عزل حراري", "Thermal"),
        ["insulation:chemical"] = ("عزل كيميائي", "Chemical insulation"),
        ["tank"] = ("عزل خزانات", "Tank"),
        ["supply"] = ("تغذية", "Supply"),
        ["plumbing:drainage"] = ("صرف صحي", "Plumbing drainage"),
        ["fixtures"] = ("تركيبات صحية", "Fixtures"),
        ["landscape:irrigation"] = ("ري حدائق", "Landscape irrigation"),
        ["planting"] = ("زراعة", "Planting"),
        ["hardscape"] = ("Hardscape", "Hardscape"),
        ["bored_piles"] = ("خوازيق حفر", "Bored piles"),
        ["driven_piles"] = ("خوازيق دق", "Driven piles"),
        ["diaphragm"] = ("ستائر ساندة", "Diaphragm"),
        ["soil_improve"] = ("تحسين تربة (خوازيق)", "Soil improve"),
        ["grouting"] = ("حقن", "Grouting"),
        ["compaction"] = ("دمك", "Compaction"),
        ["replacement"] = ("استبدال تربة", "Replacement"),
        ["public_works:irrigation"] = ("شبكات ري", "Public irrigation"),
        ["canals"] = ("ترع/تبطين", "Canals"),
        ["earthworks"] = ("أعمال ترابية", "Earthworks"),
        ["public_works:drainage"] = ("تصريف أشغال عامة", "Public drainage"),
    };

    /// <summary>المقاولات العامة الكبرى تستوعب كل نشاطات المقاولات (قطاعات + تخصصات).</summary>
    public static bool EncompassesEntireFleet(string? activityCode)
        => string.Equals(ActivityTaxonomy.Normalize(activityCode), GeneralContractingCode, StringComparison.OrdinalIgnoreCase);

    /// <summary>نشاط مقاولات/إنشاءات عام (umbrella) — يستخدم التقاط متعدد التخصصات.</summary>
    public static bool IsUmbrellaActivity(string? activityCode)
    {
        // Matches general contracting plus four broad codes; of these, only general contracting
        // also passes EncompassesEntireFleet and so gets the whole-fleet desks.
        var code = ActivityTaxonomy.Normalize(activityCode);
        return EncompassesEntireFleet(code)
            || string.Equals(code, GeneralContractingCode, StringComparison.OrdinalIgnoreCase)
            || string.Equals(code, "construction", StringComparison.OrdinalIgnoreCase)
            || string.Equals(code, "contractor", StringComparison.OrdinalIgnoreCase)
            || string.Equals(code, "engineering", StringComparison.OrdinalIgnoreCase)
            || string.Equals(code, "architecture", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>كل التخصصات مسطّحة مع مرجع قطاع.</summary>
    public static IReadOnlyList<SpecialtyRef> AllSpecialties()
    {
        // Flattens the catalog in its own order, each sector's specialties in sequence, and gives
        // every entry its built activity code and its resolved Arabic and English labels.
        var list = new List<SpecialtyRef>();
        foreach (var sec in ConstructionSectorCatalog.All)
        {
            foreach (var spec in sec.Specialties)
            {
                var (ar, en) = LabelFor(sec.Code, spec);
                list.Add(new SpecialtyRef(sec.Code, spec, SpecialtyActivityCode(sec.Code, spec), ar, en));
            }
        }
        return list;
    }

    /// <summary>تسميات مكاتب لوحة المقاولات العامة (عربي).</summary>
    public static IReadOnlyList<string> UmbrellaDeskLabelsAr()
    {
        // The fixed desk names come first, then sector Arabic names, then specialty names. Each
        // addition is skipped when an identical string, compared ordinally, is already present, so
        // first occurrences keep their position.
        var labels = new List<string>
        {
            "لوحة المقاولات العامة", "كل القطاعات", "كل التخصصات", "المشاريع", "العقود", "BOQ", "WBS", "التخطيط",
            "الموقع", "يومية", "المواد", "العمالة", "المعدات", "باطن", "القياس", "مستخلصات", "تغييرات",
            "مطالبات", "الجودة", "السلامة", "RFI", "مستندات", "تكلفة", "الفوترة", "الإغلاق",
        };
        foreach (var sec in ConstructionSectorCatalog.All)
        {
            // A sector whose Arabic name matches a fixed desk label, or another sector's name, is
            // not added a second time.
            if (!labels.Contains(sec.NameAr, StringComparer.Ordinal))
                labels.Add(sec.NameAr);
        }

        foreach (var spec in AllSpecialties())
        {
            // The sector name is added in parentheses so specialties with the same label in
            // different sectors stay distinct; if the catalog lookup returns null, the raw sector
            // code is used instead.
            var label = spec.NameAr + " (" + (ConstructionSectorCatalog.TryGet(spec.SectorCode)?.NameAr ?? spec.SectorCode) + ")";
            if (!labels.Contains(label, StringComparer.Ordinal))
                labels.Add(label);
        }

        return labels;
    }

    private static (string Ar, string En) LabelFor(string sectorCode, string specialty)
    {
        // For example, sector "roads" with specialty "drainage" builds the key "roads:drainage"
        // and gets ("تصريف طرق", "Road drainage"). A specialty found under neither key comes back
        // as its own code for both languages.
        var key = sectorCode + ":" + specialty;
        return SpecialtyLabels.TryGetValue(key, out var v)
            ? v
            : SpecialtyLabels.TryGetValue(specialty, out v)
                ? v
                : (specialty, specialty);
    }

    /// <summary>عقد شجرة النشاط: المقاولات العامة ثم القطاعات ثم التخصصات.</summary>
    public static IReadOnlyList<ActivityNode> BuildNodes()
    {
        // The root has no parent, every sector node points to the root, and every specialty node
        // points to its sector's built code. Each sector is added just before its specialties, so
        // a parent always precedes its children in the list.
        var nodes = new List<ActivityNode>
        {
            new(
                GeneralContractingCode,
                "مقاولات عامة",
                "General contracting",
                "industry",
                "realestate",
                Parent: null,
                CapabilityPack: "trading",
                LivePack: true),
        };

        foreach (var sec in ConstructionSectorCatalog.All)
        {
            var secCode = SectorActivityCode(sec.Code);
            nodes.Add(new ActivityNode(
                secCode,
                sec.NameAr,
                sec.NameEn,
                "specialization",
                "realestate",
                GeneralContractingCode,
                "trading",
                LivePack: true));

            foreach (var spec in sec.Specialties)
            {
                var (ar, en) = LabelFor(sec.Code, spec);
                // Specialty node names join the sector name and the specialty label with a dash in
                // both languages, while the code comes from SpecialtyActivityCode so TryResolve
                // can parse it back.
                nodes.Add(new ActivityNode(
                    SpecialtyActivityCode(sec.Code, spec),
                    sec.NameAr + " — " + ar,
                    sec.NameEn + " — " + en,
                    "specialization",
                    "realestate",
                    secCode,
                    "trading",
                    LivePack: true));
            }
        }

        return nodes;
    }

    /// <summary>
    /// Trims and lowercases, so " Roads " becomes "cst_roads"; SpecialtyActivityCode with
    /// "drainage" would give "cst_roads_drainage".
    /// </summary>
    public static string SectorActivityCode(string sectorCode) => ActivityPrefix + sectorCode.Trim().ToLowerInvariant();

    public static string SpecialtyActivityCode(string sectorCode, string specialtyCode)
        => ActivityPrefix + sectorCode.Trim().ToLowerInvariant() + "_" + specialtyCode.Trim().ToLowerInvariant();

    public static ActivityBinding? TryResolve(string? activityCode)
    {
        // Every check below runs on the normalized form, and an empty result means no binding.
        var code = ActivityTaxonomy.Normalize(activityCode);
        if (code.Length == 0) return null;

        // Umbrella codes bind with no sector or specialty. EncompassesAllSpecialties is true only
        // for general contracting.
        if (IsUmbrellaActivity(code) || string.Equals(code, "engineering", StringComparison.OrdinalIgnoreCase)
            || string.Equals(code, "architecture", StringComparison.OrdinalIgnoreCase))
        {
            return new ActivityBinding(code, null, null, EncompassesAllSpecialties: EncompassesEntireFleet(code));
        }

        // الاستشارات الهندسية منفصلة عن المقاولات — نشاط umbrella خاص
        if (string.Equals(code, EngineeringConsultingCode, StringComparison.OrdinalIgnoreCase))
            return new ActivityBinding(code, null, null, EncompassesAllSpecialties: false);

        // Beyond the umbrella and consulting codes, only prefixed codes can resolve to a sector or
        // specialty.
        if (!code.StartsWith(ActivityPrefix, StringComparison.OrdinalIgnoreCase)) return null;

        var rest = code[ActivityPrefix.Length..];
        // Testing longer sector codes first settles overlaps. With sectors "a" and "a_b", the code
        // "cst_a_b" binds to sector "a_b" rather than to sector "a" with specialty "b". Likewise,
        // "cst_a_b_c" is tried as specialty "c" of "a_b" before specialty "b_c" of "a".
        foreach (var sec in ConstructionSectorCatalog.All.OrderByDescending(s => s.Code.Length))
        {
            if (string.Equals(rest, sec.Code, StringComparison.OrdinalIgnoreCase))
                return new ActivityBinding(code, sec.Code, null, false);

            var secPrefix = sec.Code + "_";
            if (!rest.StartsWith(secPrefix, StringComparison.OrdinalIgnoreCase)) continue;
            var specialty = rest[secPrefix.Length..];
            // The remainder must be one of the sector's listed specialties. If it is not, the loop
            // moves on to shorter sector codes, and the method returns null once none match.
            if (sec.Specialties.Any(s => string.Equals(s, specialty, StringComparison.OrdinalIgnoreCase)))
                return new ActivityBinding(code, sec.Code, specialty, false);
        }

        return null;
    }

    /// <summary>
    /// True for every code TryResolve binds, which includes the umbrella codes and engineering
    /// consulting, not just prefixed sector and specialty codes.
    /// </summary>
    public static bool IsFleetActivity(string? activityCode)
        => TryResolve(activityCode) is not null
           || string.Equals(ActivityTaxonomy.Normalize(activityCode), GeneralContractingCode, StringComparison.OrdinalIgnoreCase);

    /// <summary>مكاتب التحكم لكل فورمة حسب النشاط — نطاق القطاع والتخصص.</summary>
    public static IReadOnlyList<OperationalDesk> OperationalDesksFor(string? activityCode)
    {
        // The code is normalized once here and reused for the binding, the taxonomy node, the desk
        // ids and the screen ids.
        var code = ActivityTaxonomy.Normalize(activityCode);
        var binding = TryResolve(code);
        // The taxonomy node's names are used for the generic desk set and as the fallback when the
        // catalog has no entry for the bound sector.
        var node = ActivityTaxonomy.Resolve(code);
        var sector = binding?.SectorCode;
        var specialty = binding?.SpecialtyCode;
        var sectorNameAr = node.NameAr;
        var sectorNameEn = node.NameEn;
        // Hyphens become underscores only inside screen ids; desk ids keep the normalized code as
        // it is.
        var slug = code.Replace('-', '_');

        List<(string Id, string LabelAr, string LabelEn)> tabs;

        // Consulting is checked first and uses its own fixed desk list instead of the construction
        // tabs.
        if (string.Equals(code, EngineeringConsultingCode, StringComparison.OrdinalIgnoreCase))
        {
            tabs = EngineeringConsultingOperationalDesks.All.ToList();
        }
        else if (EncompassesEntireFleet(code) || binding?.EncompassesAllSpecialties == true)
        {
            // لوحة شاملة: كل القطاعات وكل التخصصات
            tabs =
            [
                ("dash", "لوحة المقاولات العامة", "General contracting dashboard"),
                ("all_sectors", "كل القطاعات", "All sectors"),
                ("all_specialties", "كل التخصصات", "All specialties"),
                ("projects", "المشاريع", "Projects"),
                ("contracts", "العقود", "Contracts"),
                ("boq", "BOQ", "BOQ"),
                ("wbs", "WBS", "WBS"),
                ("plan", "التخطيط", "Planning"),
                ("site", "الموقع", "Site"),
                ("measure", "القياس", "Measurement"),
                ("ipc", "المستخلصات", "IPC"),
                ("cost", "التكلفة", "Costing"),
                ("claims", "المطالبات", "Claims"),
                ("qa", "الجودة", "Quality"),
                ("hse", "السلامة", "HSE"),
                ("close", "الإغلاق", "Closeout"),
            ];

            // Sector tabs use "sec_" plus the sector code, and specialty tabs use "sp_" plus
            // sector and specialty, so identical specialty codes under different sectors get
            // different tab ids.
            foreach (var sec in ConstructionSectorCatalog.All)
                tabs.Add(("sec_" + sec.Code, sec.NameAr, sec.NameEn));

            foreach (var spec in AllSpecialties())
                tabs.Add(("sp_" + spec.SectorCode + "_" + spec.SpecialtyCode, spec.NameAr, spec.NameEn));
        }
        else if (!string.IsNullOrWhiteSpace(specialty))
        {
            // TryResolve only sets a specialty together with its sector, so the empty-string
            // fallback only matters for a hand-built binding; the labels come through the same
            // LabelFor lookup as the tree.
            var (specAr, specEn) = LabelFor(sector ?? "", specialty);
            tabs =
            [
                ("dash", "لوحة " + specAr, specEn + " dashboard"),
                ("specialty", "تخصص " + specAr, specEn + " specialty"),
                ("projects", "مشاريع " + specAr, specEn + " projects"),
                ("boq", "BOQ " + specAr, specEn + " BOQ"),
                ("measure", "قياس " + specAr, specEn + " measure"),
                ("ipc", "مستخلصات " + specAr, specEn + " IPC"),
                ("cost", "تكلفة " + specAr, specEn + " cost"),
                ("site", "موقع " + specAr, specEn + " site"),
                ("qa", "الجودة", "Quality"),
                ("hse", "السلامة", "HSE"),
                ("close", "الإغلاق", "Closeout"),
            ];
        }
        else if (!string.IsNullOrWhiteSpace(sector))
        {
            // If the catalog has no such sector, the names fall back to the taxonomy node and no
            // specialty tabs are added.
            var sectorDef = ConstructionSectorCatalog.TryGet(sector);
            var sectorAr = sectorDef?.NameAr ?? sectorNameAr;
            var sectorEn = sectorDef?.NameEn ?? sectorNameEn;

            tabs =
            [
                ("dash", "لوحة " + sectorAr, sectorEn + " dashboard"),
                ("sector", "قطاع " + sectorAr, sectorEn + " sector"),
                ("projects", "المشاريع", "Projects"),
                ("contracts", "العقود", "Contracts"),
                ("boq", "BOQ", "BOQ"),
                ("measure", "القياس", "Measurement"),
                ("ipc", "المستخلصات", "IPC"),
                ("cost", "التكلفة", "Costing"),
                ("site", "الموقع", "Site"),
                ("qa", "الجودة", "Quality"),
                ("hse", "السلامة", "HSE"),
                ("close", "الإغلاق", "Closeout"),
            ];

            if (sectorDef is not null)
            {
                foreach (var spec in sectorDef.Specialties)
                {
                    var (specAr, specEn) = LabelFor(sector, spec);
                    // Inside one sector the tab id needs only the specialty code, unlike the
                    // whole-fleet desks, which also include the sector.
                    tabs.Add(("sp_" + spec, specAr, specEn));
                }
            }
        }
        else
        {
            // Reached by umbrella codes other than general contracting ("construction",
            // "contractor", "engineering", "architecture") and by codes with no binding: seven
            // generic tabs titled with the taxonomy node's name.
            tabs =
            [
                ("dash", "لوحة " + sectorNameAr, sectorNameEn + " dashboard"),
                ("projects", "المشاريع", "Projects"),
                ("contracts", "العقود", "Contracts"),
                ("boq", "BOQ", "BOQ"),
                ("ipc", "المستخلصات", "IPC"),
                ("cost", "التكلفة", "Costing"),
                ("close", "الإغلاق", "Closeout"),
            ];
        }

        // For example, code "cst_roads" with tab "boq" gives desk id "cst_roads__boq" and screen
        // id "CST-ACT-cst_roads-BOQ". The double underscore separates the activity code, which may
        // itself contain underscores, from the tab id.
        return tabs.Select(d => new OperationalDesk(code + "__" + d.Id, d.LabelAr, d.LabelEn, "CST-ACT-" + slug + "-" + d.Id.ToUpperInvariant()))
            .ToArray();
    }

    /// <summary>
    /// Result of TryResolve. SectorCode and SpecialtyCode are both null for umbrella and consulting
    /// codes, SpecialtyCode is set only alongside SectorCode, and EncompassesAllSpecialties is true
    /// only for general contracting.
    /// </summary>
    public sealed record ActivityBinding(
        string ActivityCode,
        string? SectorCode,
        string? SpecialtyCode,
        bool EncompassesAllSpecialties = false);

    /// <summary>
    /// One flattened specialty from AllSpecialties, carrying its parent sector code, its built
    /// activity code and its resolved Arabic and English labels.
    /// </summary>
    public sealed record SpecialtyRef(
        string SectorCode,
        string SpecialtyCode,
        string ActivityCode,
        string NameAr,
        string NameEn);

    /// <summary>
    /// Id is the activity code plus "__" and the tab id. ScreenId is the "CST-ACT-" form built in
    /// OperationalDesksFor.
    /// </summary>
    public sealed record OperationalDesk(string Id, string LabelAr, string LabelEn, string ScreenId);
}
