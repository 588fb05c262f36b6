/*
 * Holds a fixed operating package for each construction sector: a sample bill of quantities,
 * Arabic workspace tab names, cost codes, a definition-of-done checklist and report keys.
 * BuildPacks fills a case-insensitive dictionary once, when the type is first initialised, and
 * uses the helpers T, Cost, Dod, Reports and Pack to assemble each DepthPack. For resolves a
 * sector code against that dictionary and falls back to the buildings pack. All sends each sector
 * in ConstructionSectorCatalog through For, and MeetsOperationalFloor checks a resolved pack
 * against minimum list sizes. The dictionary is private and only read after it is built, so
 * repeated lookups of one key return the same shared pack instance.
 */
namespace LanreRen.Core.Construction;

/// <summary>حزم تشغيل عميقة لكل قطاع (ليست مؤشّرات صكلية فقط) — BOQ + تبويبات + تكلفة + DoD + تقارير.</summary>
public static class ConstructionSectorOperationalDepth
{
    /// <summary>
    /// Minimum BOQ lines needed to pass MeetsOperationalFloor. Most sectors here define exactly 8
    /// lines, buildings has 12 and roads 10, so taking a single line out of most packs makes them
    /// fail.
    /// </summary>
    public const int MinBoqLines = 8;
    /// <summary>
    /// Minimum workspace tab count. The smallest packs here have 13 tabs (marine, insulation,
    /// plumbing, landscape, piling, soil_improvement, public_works), and buildings has the most
    /// with 24.
    /// </summary>
    public const int MinWorkspaceTabs = 12;
    /// <summary>
    /// Minimum cost codes. Every pack gets its codes from Cost, which yields eight, so this floor
    /// holds for all sectors as long as Cost keeps its list.
    /// </summary>
    public const int MinCostCodes = 6;

    /// <summary>
    /// Bundle returned for one sector. SectorCode is the string passed to Pack, and Boq holds nodes
    /// made by T. CostCodes, DodChecklistAr and ReportKeys come from the shared builders, and
    /// WorkspaceTabsAr is a hand-written list for each sector.
    /// </summary>
    public sealed record DepthPack(
        string SectorCode,
        IReadOnlyList<ConstructionSectorTemplates.TemplateNode> Boq,
        IReadOnlyList<string> WorkspaceTabsAr,
        IReadOnlyList<CostCode> CostCodes,
        IReadOnlyList<string> DodChecklistAr,
        IReadOnlyList<string> ReportKeys);

    /// <summary>
    /// Pair built by Cost. Code is the sector prefix joined to a category suffix with a hyphen,
    /// such as BL-MAT, and NameAr is the Arabic category name.
    /// </summary>
    public sealed record CostCode(string Code, string NameAr);

    /// <summary>
    /// Built once during type initialisation. BuildPacks must register buildings, because For
    /// indexes that key directly as its fallback and would throw KeyNotFoundException without it.
    /// </summary>
    static readonly Dictionary<string, DepthPack> Packs = BuildPacks();

    /// <summary>
    /// Never returns null while buildings is registered; a miss yields the fallback pack instead.
    /// </summary>
    public static DepthPack For(string sectorCode)
    {
        // Null becomes buildings and surrounding whitespace is trimmed, so " Roads " resolves to
        // roads. An empty or all-space string trims to an empty key, finds nothing and falls
        // through to buildings.
        var key = (sectorCode ?? "buildings").Trim().ToLowerInvariant();
        // Any code with no pack, including a misspelled one, silently gets the buildings pack. A
        // caller can tell a miss from a real buildings request only by comparing the returned
        // SectorCode with what it asked for.
        return Packs.TryGetValue(key, out var p) ? p : Packs["buildings"];
    }

    /// <summary>
    /// Gives one entry per catalog sector, in catalog order. Each catalog code with no pack here
    /// maps to the buildings pack, so the result can hold that same instance more than once.
    /// </summary>
    public static IReadOnlyList<DepthPack> All() =>
        ConstructionSectorCatalog.All.Select(s => For(s.Code)).ToArray();

    /// <summary>
    /// Because For falls back, an unknown sector is judged against the buildings pack and passes,
    /// since that pack meets every threshold.
    /// </summary>
    public static bool MeetsOperationalFloor(string sectorCode)
    {
        var p = For(sectorCode);
        // The DoD floor of 8 and report floor of 5 are literals, not constants. Dod always yields
        // 12 items and Reports 6, so only the BOQ and tab counts can drop below their floors;
        // every pack built here currently passes.
        return p.Boq.Count >= MinBoqLines
               && p.WorkspaceTabsAr.Count >= MinWorkspaceTabs
               && p.CostCodes.Count >= MinCostCodes
               && p.DodChecklistAr.Count >= 8
               && p.ReportKeys.Count >= 5;
    }

    /// <summary>
    /// Builds a BOQ template node from code, Arabic name, unit, quantity and unit rate, and always
    /// passes "Item" as the last argument. Quantity and rate are handed over separately; no line
    /// total is computed here.
    /// </summary>
    private static ConstructionSectorTemplates.TemplateNode T(
        string code,
        string nameAr,
        string unit,
        decimal qty,
        decimal rate) =>
        new(code, nameAr, unit, qty, rate, "Item");

    private static Dictionary<string, DepthPack> BuildPacks()
    {
        // Case-insensitive keys let For's lookup match any casing of a registered code,
        // independent of its own lowercasing.
        var d = new Dictionary<string, DepthPack>(StringComparer.OrdinalIgnoreCase);

        // Buildings doubles as the fallback for unknown codes in For, so renaming or removing this
        // entry breaks every miss. In each entry the dictionary key and the first argument to Pack
        // are the same string, which keeps SectorCode equal to the key; keep them in step when
        // adding a sector.
        d["buildings"] = Pack("buildings",
            [
                T("BL-01", "أعمال ترابية وأساسات", "M3", 1500, 85),
                T("BL-02", "خرسانة عادية ومسلحة", "M3", 2200, 1450),
                T("BL-03", "هيكل معدني / أسقف", "TON", 180, 12500),
                T("BL-04", "بناء وحوائط", "M2", 6500, 55),
                T("BL-05", "محارة ودهانات", "M2", 8000, 42),
                T("BL-06", "أرضيات وأسقف مستعارة", "M2", 7200, 95),
                T("BL-07", "نجارة وأبواب ونوافذ", "LS", 1, 285000),
                T("BL-08", "أعمال كهرباء LV", "LS", 1, 310000),
                T("BL-09", "أعمال ميكانيكا / HVAC / حريق", "LS", 1, 420000),
                T("BL-10", "سباكة وتغذية وصرف", "LS", 1, 195000),
                T("BL-11", "مصاعد وأنظمة خاصة", "EA", 4, 185000),
                T("BL-12", "اختبارات وتسليم و As-Built", "LS", 1, 85000),
            ],
            ["لوحة", "المشاريع", "العقود", "BOQ", "WBS", "التخطيط", "الموقع", "يومية", "المواد", "العمالة", "المعدات", "باطن", "القياس", "مستخلصات", "تغييرات", "مطالبات", "الجودة", "السلامة", "RFI", "مستندات", "تكلفة", "تشطيبات/MEP", "الفوترة", "الإغلاق"],
            Cost("BL"), Dod("مبنى"), Reports("building"));

        // Roads is the only pack with 10 BOQ lines. Its asphalt binder and surface lines share the
        // quantity 42000 M2 but carry different rates.
        d["roads"] = Pack("roads",
            [
                T("RD-01", "مسح ومحاذاة", "KM", 12, 8500),
                T("RD-02", "أعمال ترابية وتسوية", "M3", 25000, 45),
                T("RD-03", "طبقة تأسيس / Subgrade", "M2", 48000, 28),
                T("RD-04", "طبقة أساس", "M3", 9000, 85),
                T("RD-05", "أسفلت Binder", "M2", 42000, 95),
                T("RD-06", "أسفلت سطح", "M2", 42000, 120),
                T("RD-07", "تصريف مياه وأحواض", "M", 1800, 65),
                T("RD-08", "أرصفة وحواجز", "M", 2400, 48),
                T("RD-09", "إنارة وعلامات مرورية", "LS", 1, 220000),
                T("RD-10", "اختبارات مواد وطبقات", "LS", 1, 65000),
            ],
            ["لوحة الطرق", "المشاريع", "محاذاة", "ترابية", "طبقات", "أسفلت", "تصريف", "منشآت", "معدات", "اختبارات", "قياسات", "BOQ", "مستخلصات", "مطالبات", "تغييرات", "تكلفة", "تقارير", "الإغلاق"],
            Cost("RD"), Dod("طريق"), Reports("road"));

        d["bridges"] = Pack("bridges",
            [
                T("BR-01", "أساسات وخوازيق كوبري", "M", 1200, 520),
                T("BR-02", "بحور خرسانية", "M3", 1800, 1650),
                T("BR-03", "هيكل معدني / جمالونات", "TON", 420, 14500),
                T("BR-04", "دعامات وركائز", "EA", 24, 85000),
                T("BR-05", "بلاطة سطح", "M2", 6500, 380),
                T("BR-06", "عوازل ومفاصل تمدد", "M", 800, 420),
                T("BR-07", "حماية وتشطيبات", "LS", 1, 190000),
                T("BR-08", "اختبارات تحميل وتسليم", "LS", 1, 125000),
            ],
            ["لوحة الكباري", "المشاريع", "بحور", "خرسانة", "معدن", "أنفاق/علوي", "قياسات", "BOQ", "مستخلصات", "مطالبات", "تغييرات", "تكلفة", "الجودة", "السلامة", "تقارير", "الإغلاق"],
            Cost("BR"), Dod("كوبري"), Reports("bridge"));

        // Across all packs, every LS (lump-sum) line has quantity 1, so its rate carries the whole
        // price. Rail also measures track-length items in KM, each with quantity 8.
        d["rail_metro"] = Pack("rail_metro",
            [
                T("RL-01", "أعمال مدنية للمسار", "KM", 8, 420000),
                T("RL-02", "قضبان ومثبتات", "KM", 8, 380000),
                T("RL-03", "محطات مدنية", "EA", 4, 950000),
                T("RL-04", "إشارات وتحكم", "LS", 1, 620000),
                T("RL-05", "كهرباء جر", "KM", 8, 210000),
                T("RL-06", "كهروميكانيك محطات", "LS", 1, 480000),
                T("RL-07", "اختبارات أنظمة", "LS", 1, 175000),
                T("RL-08", "تشغيل تجريبي وتسليم", "LS", 1, 140000),
            ],
            ["لوحة السكك", "مسار", "محطات", "إشارات", "كهرباء", "كهروميكانيك", "قياسات", "BOQ", "مستخلصات", "تكلفة", "الجودة", "السلامة", "تقارير", "الإغلاق"],
            Cost("RL"), Dod("سكك"), Reports("rail"));

        d["water"] = Pack("water",
            [
                T("WT-01", "حفر وردم خطوط", "M3", 4500, 55),
                T("WT-02", "تمديد مواسير تغذية", "M", 8500, 220),
                T("WT-03", "محطة ضخ / رفع", "LS", 1, 780000),
                T("WT-04", "محطة تنقية", "LS", 1, 1250000),
                T("WT-05", "خزانات أرضية/علوية", "M3", 3200, 480),
                T("WT-06", "غرف محابس وتفتيش", "EA", 65, 8500),
                T("WT-07", "اختبار ضغط وتشغيل", "LS", 1, 95000),
                T("WT-08", "تسليم وتشغيل وصيانة أولية", "LS", 1, 72000),
            ],
            ["لوحة المياه", "شبكات", "محطات", "ضخ", "معالجة", "خزانات", "حفر", "خطوط", "اختبار", "تشغيل", "قياسات", "BOQ", "مستخلصات", "تكلفة", "تقارير", "الإغلاق"],
            Cost("WT"), Dod("مياه"), Reports("water"));

        d["wastewater"] = Pack("wastewater",
            [
                T("WW-01", "حفر شبكات صرف", "M3", 5200, 58),
                T("WW-02", "خطوط انحدار", "M", 7200, 195),
                T("WW-03", "خطوط طرد", "M", 2800, 310),
                T("WW-04", "محطات رفع", "EA", 6, 420000),
                T("WW-05", "محطة معالجة WWTP", "LS", 1, 2100000),
                T("WW-06", "غرف تفتيش", "EA", 120, 6200),
                T("WW-07", "اختبارات ضيق وتشغيل", "LS", 1, 110000),
                T("WW-08", "تسليم وتشغيل", "LS", 1, 85000),
            ],
            ["لوحة الصرف", "شبكات", "محطات رفع", "معالجة", "طرد", "انحدار", "غرف", "اختبار", "قياسات", "BOQ", "مستخلصات", "تكلفة", "تقارير", "الإغلاق"],
            Cost("WW"), Dod("صرف"), Reports("wastewater"));

        d["marine"] = Pack("marine",
            [
                T("MR-01", "أعمال بحرية تحضيرية", "LS", 1, 320000),
                T("MR-02", "أرصفة بحرية", "M", 450, 18500),
                T("MR-03", "حواجز أمواج", "M3", 28000, 95),
                T("MR-04", "حماية شاطئية", "M", 1200, 2400),
                T("MR-05", "خرسانة بحرية", "M3", 6500, 1650),
                T("MR-06", "معدات بحرية / ساعات", "HR", 1800, 950),
                T("MR-07", "مسح بحري", "LS", 1, 145000),
                T("MR-08", "تسليم وتشغيل", "LS", 1, 98000),
            ],
            ["لوحة بحرية", "أرصفة", "حواجز", "حماية", "معدات بحرية", "قياسات", "BOQ", "مستخلصات", "مطالبات", "تكلفة", "السلامة", "تقارير", "الإغلاق"],
            Cost("MR"), Dod("بحري"), Reports("marine"));

        d["dredging"] = Pack("dredging",
            [
                T("DR-01", "تكريك رأسمالي", "M3", 85000, 18),
                T("DR-02", "تكريك صيانة", "M3", 22000, 22),
                T("DR-03", "نقل ناتج التكريك", "M3", 85000, 6),
                T("DR-04", "مناطق إلقاء", "LS", 1, 95000),
                T("DR-05", "مسح هيدروغرافي", "LS", 1, 120000),
                T("DR-06", "تشغيل كراكات/سفن", "HR", 2400, 1100),
                T("DR-07", "تحليل تربة بحرية", "LS", 1, 65000),
                T("DR-08", "تقارير أعماق وتسليم", "LS", 1, 72000),
            ],
            ["لوحة تكريك", "مناطق", "أعماق", "عمليات", "معدات/سفن", "تربة", "أحجام", "إلقاء", "مسح", "قياسات", "BOQ", "مستخلصات", "مطالبات", "تكلفة", "تقارير", "الإغلاق"],
            Cost("DR"), Dod("تكريك"), Reports("dredging"));

        d["electrical"] = Pack("electrical",
            [
                T("EL-01", "محطات محولات", "EA", 6, 420000),
                T("EL-02", "كابلات MV/HV", "M", 12000, 145),
                T("EL-03", "كابلات LV وتغذية", "M", 18000, 55),
                T("EL-04", "لوحات توزيع", "EA", 48, 28000),
                T("EL-05", "خطوط هوائية", "KM", 25, 95000),
                T("EL-06", "إنارة شبكات", "EA", 800, 1850),
                T("EL-07", "اختبار وتشغيل", "LS", 1, 135000),
                T("EL-08", "تسليم وCommissioning", "LS", 1, 95000),
            ],
            ["لوحة كهرباء", "محطات", "محولات", "كابلات", "نقل", "توزيع", "إنارة", "اختبار", "تشغيل", "BOQ", "مستخلصات", "تكلفة", "الجودة", "تقارير", "الإغلاق"],
            Cost("EL"), Dod("كهرباء"), Reports("electrical"));

        // Report keys here use the prefix eme rather than the sector code, so code that builds
        // report names must not assume the prefix equals SectorCode.
        d["electromechanical"] = Pack("electromechanical",
            [
                T("EM-01", "مصاعد", "EA", 12, 185000),
                T("EM-02", "سلالم متحركة / سيور", "EA", 6, 240000),
                T("EM-03", "HVAC مركزي", "LS", 1, 780000),
                T("EM-04", "مكافحة حريق", "LS", 1, 310000),
                T("EM-05", "مضخات وأنظمة ميكانيكية", "EA", 28, 42000),
                T("EM-06", "تركيب وربط", "LS", 1, 195000),
                T("EM-07", "اختبار وتشغيل", "LS", 1, 125000),
                T("EM-08", "تسليم وضمان", "LS", 1, 85000),
            ],
            ["لوحة كهروميكانيك", "مصاعد", "HVAC", "حريق", "مضخات", "تركيب", "اختبار", "تشغيل", "تسليم", "BOQ", "مستخلصات", "تكلفة", "الجودة", "تقارير", "الإغلاق"],
            Cost("EM"), Dod("كهروميكانيك"), Reports("eme"));

        d["telecom"] = Pack("telecom",
            [
                T("TC-01", "أبراج مواقع", "EA", 18, 95000),
                T("TC-02", "فايبر ضوئي", "M", 45000, 12),
                T("TC-03", "كابلات هيكلية", "M", 22000, 18),
                T("TC-04", "خزائن وغرف معدات", "EA", 35, 28000),
                T("TC-05", "مركز بيانات / رفوف", "LS", 1, 520000),
                T("TC-06", "CCTV و Access", "LS", 1, 185000),
                T("TC-07", "اختبار وقبول", "LS", 1, 78000),
                T("TC-08", "تشغيل وتسليم", "LS", 1, 65000),
            ],
            ["لوحة اتصالات", "أبراج", "فايبر", "خزائن", "كابلات", "مواقع", "تركيب", "اختبار", "قبول", "BOQ", "مستخلصات", "تكلفة", "تقارير", "الإغلاق"],
            Cost("TC"), Dod("اتصالات"), Reports("telecom"));

        d["finishing"] = Pack("finishing",
            [
                T("FN-01", "محارة", "M2", 12000, 28),
                T("FN-02", "دهانات", "M2", 14000, 22),
                T("FN-03", "أرضيات", "M2", 9500, 85),
                T("FN-04", "أسقف مستعارة", "M2", 7200, 65),
                T("FN-05", "نجارة", "LS", 1, 210000),
                T("FN-06", "ألومنيوم وزجاج", "M2", 2800, 420),
                T("FN-07", "ديكور خاص", "LS", 1, 145000),
                T("FN-08", "تنظيف وتسليم", "LS", 1, 42000),
            ],
            ["لوحة تشطيبات", "محارة", "دهانات", "أرضيات", "أسقف", "نجارة", "ألومنيوم", "قياسات", "BOQ", "مستخلصات", "تكلفة", "الجودة", "تقارير", "الإغلاق"],
            Cost("FN"), Dod("تشطيبات"), Reports("finishing"));

        // Cost codes here use the prefix IS while BOQ lines use IN, so this sector's cost codes
        // and BOQ codes do not share a prefix.
        d["insulation"] = Pack("insulation",
            [
                T("IN-01", "عزل مائي أسطح", "M2", 8500, 55),
                T("IN-02", "عزل حراري", "M2", 9200, 48),
                T("IN-03", "عزل كيميائي", "M2", 2100, 95),
                T("IN-04", "عزل خزانات", "M2", 1800, 120),
                T("IN-05", "عزل أساسات", "M2", 3500, 75),
                T("IN-06", "مواد وتوريد", "LS", 1, 165000),
                T("IN-07", "اختبارات ضيق", "LS", 1, 48000),
                T("IN-08", "تسليم وضمان", "LS", 1, 35000),
            ],
            ["لوحة عزل", "مائي", "حراري", "كيميائي", "أسطح", "خزانات", "قياسات", "BOQ", "مستخلصات", "تكلفة", "الجودة", "تقارير", "الإغلاق"],
            Cost("IS"), Dod("عزل"), Reports("insulation"));

        d["plumbing"] = Pack("plumbing",
            [
                T("PB-01", "تغذية مياه داخلية", "M", 6500, 45),
                T("PB-02", "صرف صحي داخلي", "M", 5800, 52),
                T("PB-03", "تركيبات صحية", "EA", 420, 850),
                T("PB-04", "سخانات ومضخات", "EA", 48, 4200),
                T("PB-05", "شبكات حريق رطبة", "M", 2200, 95),
                T("PB-06", "اختبارات ضغط", "LS", 1, 38000),
                T("PB-07", "تشغيل وتسليم", "LS", 1, 28000),
                T("PB-08", "ضمان وصيانة أولية", "LS", 1, 22000),
            ],
            ["لوحة سباكة", "المشاريع", "تغذية", "صرف", "تركيبات", "اختبارات", "قياسات", "BOQ", "مستخلصات", "تكلفة", "الجودة", "تقارير", "الإغلاق"],
            Cost("PB"), Dod("سباكة"), Reports("plumbing"));

        // BOQ codes start with LS, the same letters as the lump-sum unit, while the cost codes use
        // LD, so a code such as LS-06 with unit LS is easy to misread.
        d["landscape"] = Pack("landscape",
            [
                T("LS-01", "تجهيز تربة زراعية", "M3", 4200, 35),
                T("LS-02", "زراعة ومسطحات", "M2", 18000, 28),
                T("LS-03", "شبكات ري", "M", 9500, 42),
                T("LS-04", "Hardscape وممرات", "M2", 6500, 95),
                T("LS-05", "إضاءة حدائق", "EA", 320, 1200),
                T("LS-06", "أثاث خارجي", "LS", 1, 85000),
                T("LS-07", "صيانة أولية", "LS", 1, 45000),
                T("LS-08", "تسليم", "LS", 1, 28000),
            ],
            ["لوحة لاندسكيب", "المشاريع", "ري", "زراعة", "مسطحات", "Hardscape", "إضاءة", "قياسات", "BOQ", "مستخلصات", "تكلفة", "تقارير", "الإغلاق"],
            Cost("LD"), Dod("لاندسكيب"), Reports("landscape"));

        d["piling"] = Pack("piling",
            [
                T("PL-01", "خوازيق محفورة", "M", 4500, 420),
                T("PL-02", "خوازيق مدقوقة", "M", 2800, 380),
                T("PL-03", "ستائر ساندة", "M2", 3200, 195),
                T("PL-04", "حفر عميق", "M3", 12000, 65),
                T("PL-05", "حقن تربة", "M3", 1800, 210),
                T("PL-06", "اختبارات تحميل", "EA", 24, 15000),
                T("PL-07", "تقارير جيوتقنية", "LS", 1, 75000),
                T("PL-08", "تسليم أساسات", "LS", 1, 48000),
            ],
            ["لوحة خوازيق", "حفر عميق", "حقن", "ستائر", "قياسات", "اختبارات", "BOQ", "مستخلصات", "تكلفة", "الجودة", "السلامة", "تقارير", "الإغلاق"],
            Cost("PL"), Dod("خوازيق"), Reports("piling"));

        // Report keys use soil rather than soil_improvement, so soil_project_summary is the
        // resulting summary key.
        d["soil_improvement"] = Pack("soil_improvement",
            [
                T("SI-01", "حقن تربة", "M3", 3500, 190),
                T("SI-02", "دمك ديناميكي", "M2", 22000, 42),
                T("SI-03", "استبدال تربة ضعيفة", "M3", 8500, 85),
                T("SI-04", "أعمدة حجرية / رملية", "M", 4200, 160),
                T("SI-05", "اختبارات تحمل", "EA", 40, 8500),
                T("SI-06", "مراقبة هبوط", "LS", 1, 65000),
                T("SI-07", "تقارير تحسين", "LS", 1, 42000),
                T("SI-08", "تسليم", "LS", 1, 28000),
            ],
            ["لوحة تحسين تربة", "المشاريع", "حقن", "دمك", "استبدال", "اختبارات", "قياسات", "BOQ", "مستخلصات", "تكلفة", "الجودة", "تقارير", "الإغلاق"],
            Cost("SI"), Dod("تحسين تربة"), Reports("soil"));

        d["public_works"] = Pack("public_works",
            [
                T("PW-01", "شبكات ري", "M", 12000, 55),
                T("PW-02", "ترع وتبطين", "M", 4500, 280),
                T("PW-03", "أعمال ترابية عامة", "M3", 35000, 38),
                T("PW-04", "تصريف سطحي", "M", 6800, 72),
                T("PW-05", "منشآت صغيرة / عبارات", "EA", 18, 95000),
                T("PW-06", "طرق خدمة", "M2", 22000, 85),
                T("PW-07", "اختبارات وتشغيل", "LS", 1, 65000),
                T("PW-08", "تسليم", "LS", 1, 42000),
            ],
            ["لوحة أشغال عامة", "المشاريع", "ري", "ترع", "تبطين", "حفر ردم", "تصريف", "قياسات", "BOQ", "مستخلصات", "تكلفة", "تقارير", "الإغلاق"],
            Cost("PW"), Dod("أشغال عامة"), Reports("public_works"));

        // The returned dictionary holds 18 sectors. A sector listed by ConstructionSectorCatalog
        // but missing here resolves to buildings through For and appears that way in All.
        return d;
    }

    /// <summary>
    /// Positional pass-through into DepthPack. Argument order must match the record's parameters:
    /// tabs, dod and reports are all string lists, so swapping two of them would still compile and
    /// fill the wrong field.
    /// </summary>
    private static DepthPack Pack(
        string sector,
        IReadOnlyList<ConstructionSectorTemplates.TemplateNode> boq,
        IReadOnlyList<string> tabs,
        IReadOnlyList<CostCode> costs,
        IReadOnlyList<string> dod,
        IReadOnlyList<string> reports) =>
        new(sector, boq, tabs, costs, dod, reports);

    /// <summary>
    /// Gives every sector the same eight categories; only the prefix differs. For example,
    /// Cost("RD") yields RD-LAB, RD-MAT, RD-EQP, RD-SUB, RD-OH, RD-CONT, RD-QA and RD-HSE, and each
    /// call builds a new list.
    /// </summary>
    private static IReadOnlyList<CostCode> Cost(string prefix) =>
    [
        new CostCode(prefix + "-LAB", "عمالة"),
        new CostCode(prefix + "-MAT", "مواد"),
        new CostCode(prefix + "-EQP", "معدات"),
        new CostCode(prefix + "-SUB", "باطن"),
        new CostCode(prefix + "-OH", "مصاريف غير مباشرة"),
        new CostCode(prefix + "-CONT", "احتياطي"),
        new CostCode(prefix + "-QA", "جودة وفحص"),
        new CostCode(prefix + "-HSE", "سلامة"),
    ];

    /// <summary>
    /// Twelve checklist steps shared by all sectors. Only the first step interpolates the label, so
    /// the packs differ in their opening item alone and share the other eleven strings.
    /// </summary>
    private static IReadOnlyList<string> Dod(string label) =>
    [
        $"إنشاء مشروع {label}",
        "تعيين عقد ونوعه",
        "تحميل قالب BOQ/WBS",
        "ميزانية وتكويد تكلفة",
        "تخطيط وجدول",
        "مشتريات وصرف مواد",
        "عمالة ومعدات",
        "قياس وتقدم",
        "مستخلص مرحلي",
        "أوامر تغيير / مطالبات",
        "جودة وسلامة ومستندات",
        "إغلاق وتسليم",
    ];

    /// <summary>
    /// Six keys, each the given key plus a fixed suffix. For example, Reports("road") gives
    /// road_project_summary through road_site_daily, which clears MeetsOperationalFloor's minimum
    /// of five.
    /// </summary>
    private static IReadOnlyList<string> Reports(string key) =>
    [
        $"{key}_project_summary",
        $"{key}_boq_progress",
        $"{key}_cost_control",
        $"{key}_ipc_register",
        $"{key}_claims_variations",
        $"{key}_site_daily",
    ];
}
