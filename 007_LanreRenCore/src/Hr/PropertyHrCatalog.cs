/*
 * Builds seed lists of HR departments and positions for business verticals. Each Append method
 * writes a fixed set of rows into two lists the caller owns, so several verticals can be merged by
 * calling their methods one after another on the same lists. Every row passes through Dept or Pos,
 * which add it only when no row in that list already has the same code, ignoring case. The first
 * row written for a code therefore wins, and repeating a call adds nothing. Positions link to
 * departments only through a department code string.
 */
namespace LanreRen.Core.Hr;

/// <summary>
/// DepartmentCode holds the Code of a department row. JobGrade is a plain string; in the seeds
/// below, managers mostly carry G2 or G3 and helpers G6.
/// </summary>
public sealed record HrOrgPositionSeed(
    string Code,
    string NameAr,
    string NameEn,
    string DepartmentCode,
    string JobGrade);

/// <summary>
/// Groups a department list and a position list under a profile key. Both are exposed as read-only
/// lists, while the Append methods fill mutable List instances.
/// </summary>
public sealed record HrOrgSeedBundle(
    string ProfileKey,
    IReadOnlyList<HrOrgDepartmentSeed> Departments,
    IReadOnlyList<HrOrgPositionSeed> Positions);

/// <summary>
/// The methods mutate the lists passed in and return nothing. Each vertical uses its own code
/// prefix, so the literal catalogs here never clash with one another. The call order still decides
/// which row wins if a code does repeat, as with the engineering rows or repeated calls.
/// </summary>
public static class VerticalHrCatalogs
{
    /// <summary>
    /// Adds three departments and ten positions. The two TRD-DSP positions attach to the TRD-WH
    /// department, because no dispatch department is seeded.
    /// </summary>
    public static void AppendTrading(List<HrOrgDepartmentSeed> d, List<HrOrgPositionSeed> p)
    {
        Dept(d, "TRD-SLS", "مبيعات الجملة", "Wholesale sales");
        Dept(d, "TRD-WH", "المخازن والتوزيع", "Warehousing & distribution");
        Dept(d, "TRD-CR", "الائتمان والتحصيل", "Credit & collections");
        Pos(p, "TRD-SLS-MGR", "مدير مبيعات جملة", "Wholesale sales manager", "TRD-SLS", "G3");
        Pos(p, "TRD-SLS-REP", "مندوب مبيعات", "Sales representative", "TRD-SLS", "G4");
        Pos(p, "TRD-SLS-AST", "مساعد مبيعات", "Sales assistant", "TRD-SLS", "G6");
        Pos(p, "TRD-CR-AN", "محلل ائتمان", "Credit analyst", "TRD-CR", "G4");
        Pos(p, "TRD-CR-COL", "محصل", "Collector", "TRD-CR", "G4");
        Pos(p, "TRD-WH-MGR", "مدير مخازن", "Warehouse manager", "TRD-WH", "G3");
        Pos(p, "TRD-WH-KP", "أمين مخزن", "Storekeeper", "TRD-WH", "G4");
        Pos(p, "TRD-WH-PK", "منتقي / preparator", "Picker", "TRD-WH", "G5");
        Pos(p, "TRD-DSP-DRV", "سائق توزيع", "Delivery driver", "TRD-WH", "G5");
        Pos(p, "TRD-DSP-DS", "مشرف توزيع", "Dispatch supervisor", "TRD-WH", "G4");
    }

    /// <summary>
    /// Adds two departments and seven positions. The merchandiser belongs to store operations, not
    /// to retail inventory.
    /// </summary>
    public static void AppendRetail(List<HrOrgDepartmentSeed> d, List<HrOrgPositionSeed> p)
    {
        Dept(d, "RTL-STR", "المتجر / الفروع", "Store operations");
        Dept(d, "RTL-INV", "مخزون التجزئة", "Retail inventory");
        Pos(p, "RTL-STR-MGR", "مدير متجر", "Store manager", "RTL-STR", "G3");
        Pos(p, "RTL-STR-SUP", "مشرف مبيعات", "Floor supervisor", "RTL-STR", "G4");
        Pos(p, "RTL-CSH", "كاشير", "Cashier", "RTL-STR", "G5");
        Pos(p, "RTL-SAL", "بائع", "Sales associate", "RTL-STR", "G5");
        Pos(p, "RTL-STK", "مسؤول مخزون فرع", "Branch stock controller", "RTL-INV", "G4");
        Pos(p, "RTL-RCV", "مسؤول استلام", "Receiving clerk", "RTL-INV", "G5");
        Pos(p, "RTL-VIS", "Merchandiser / ترتيب", "Merchandiser", "RTL-STR", "G5");
    }

    /// <summary>
    /// Adds two departments and six positions. Proposal work sits under business development, and
    /// all other roles sit under service delivery.
    /// </summary>
    public static void AppendServices(List<HrOrgDepartmentSeed> d, List<HrOrgPositionSeed> p)
    {
        Dept(d, "SVC-DLV", "تسليم الخدمات", "Service delivery");
        Dept(d, "SVC-BD", "تطوير الأعمال", "Business development");
        Pos(p, "SVC-MGR", "مدير خدمات", "Service delivery manager", "SVC-DLV", "G3");
        Pos(p, "SVC-CON", "استشاري / منفّذ", "Consultant", "SVC-DLV", "G4");
        Pos(p, "SVC-AN", "محلل", "Analyst", "SVC-DLV", "G4");
        Pos(p, "SVC-AST", "مساعد مشروع", "Project assistant", "SVC-DLV", "G6");
        Pos(p, "SVC-BD-MGR", "مدير تطوير أعمال", "BD manager", "SVC-BD", "G3");
        Pos(p, "SVC-BD-OF", "مسؤول عروض", "Proposal officer", "SVC-BD", "G4");
    }

    /// <summary>
    /// Position CST-PLN shares its code with department CST-PLN. The two lists are deduplicated
    /// separately, so both rows are kept. The project manager is placed under planning rather than
    /// under site.
    /// </summary>
    public static void AppendConstruction(List<HrOrgDepartmentSeed> d, List<HrOrgPositionSeed> p)
    {
        Dept(d, "CST-SITE", "الموقع", "Site");
        Dept(d, "CST-ENG", "الهندسة / QS", "Site engineering");
        Dept(d, "CST-PLN", "التخطيط", "Planning");
        Dept(d, "CST-PR", "المشتريات الموقع", "Site procurement");
        Pos(p, "CST-PM", "مدير مشروع مقاولات", "Construction PM", "CST-PLN", "G3");
        Pos(p, "CST-PE", "مهندس موقع", "Site engineer", "CST-SITE", "G4");
        Pos(p, "CST-FOR", "مراقب", "Foreman", "CST-SITE", "G5");
        Pos(p, "CST-QS", "مسّاح كميات", "Quantity surveyor", "CST-ENG", "G4");
        Pos(p, "CST-PLN", "مخطط", "Planner", "CST-PLN", "G4");
        Pos(p, "CST-HSE", "مسؤول سلامة", "HSE officer", "CST-SITE", "G4");
        Pos(p, "CST-STORE", "مسؤول موقع / مخزن", "Site storekeeper", "CST-SITE", "G5");
        Pos(p, "CST-LAB", "عامل / مساعد", "Laborer / helper", "CST-SITE", "G6");
    }

    /// <summary>
    /// Adds three departments and seven positions. The workshop gets four positions, the showroom
    /// two and finance one.
    /// </summary>
    public static void AppendAutomotive(List<HrOrgDepartmentSeed> d, List<HrOrgPositionSeed> p)
    {
        Dept(d, "AUT-SHW", "المعرض", "Showroom");
        Dept(d, "AUT-SVC", "الورشة / الصيانة", "Service workshop");
        Dept(d, "AUT-FIN", "تمويل / F&I", "Finance & insurance");
        Pos(p, "AUT-SHW-MGR", "مدير معرض", "Showroom manager", "AUT-SHW", "G3");
        Pos(p, "AUT-SAL", "مستشار مبيعات", "Sales consultant", "AUT-SHW", "G4");
        Pos(p, "AUT-FNI", "مسؤول تمويل", "F&I officer", "AUT-FIN", "G4");
        Pos(p, "AUT-SVC-MGR", "مدير ورشة", "Service manager", "AUT-SVC", "G3");
        Pos(p, "AUT-TECH", "فني صيانة", "Technician", "AUT-SVC", "G5");
        Pos(p, "AUT-ADV", "مستشار خدمة", "Service advisor", "AUT-SVC", "G4");
        Pos(p, "AUT-PRT", "مسؤول قطع غيار", "Parts specialist", "AUT-SVC", "G5");
    }

    /// <summary>
    /// With hospital false this adds three departments and four positions. With true it also adds
    /// inpatient, laboratory and radiology, for six departments and seven positions. Calling it
    /// with false and then with true on the same lists adds only the hospital rows the second time,
    /// since the rest already exist.
    /// </summary>
    public static void AppendHealth(List<HrOrgDepartmentSeed> d, List<HrOrgPositionSeed> p, bool hospital)
    {
        Dept(d, "HL-CLN", "العيادات", "Clinical");
        Dept(d, "HL-NRS", "التمريض", "Nursing");
        Dept(d, "HL-ADM", "الاستقبال", "Reception");
        Pos(p, "HL-DOC", "طبيب", "Physician", "HL-CLN", "G2");
        Pos(p, "HL-NRS-RN", "ممرض / ممرضة", "Registered nurse", "HL-NRS", "G3");
        Pos(p, "HL-REC", "موظف استقبال", "Receptionist", "HL-ADM", "G5");
        Pos(p, "HL-CLN-AST", "مساعد طبي", "Clinical assistant", "HL-CLN", "G5");
        if (hospital)
        {
            Dept(d, "HL-IPD", "التنويم", "Inpatient");
            Dept(d, "HL-LAB", "المختبر", "Laboratory");
            Dept(d, "HL-RAD", "الأشعة", "Radiology");
            Pos(p, "HL-IPD-CHG", "ممرض رئيس", "Charge nurse", "HL-IPD", "G3");
            Pos(p, "HL-LAB-TEC", "فني مختبر", "Lab technician", "HL-LAB", "G5");
            Pos(p, "HL-RAD-TEC", "فني أشعة", "Radiology technician", "HL-RAD", "G5");
        }
    }

    /// <summary>
    /// The general manager is placed in the front office department, because no management
    /// department is seeded. HT-REC shares its Arabic name with HL-REC, but the codes differ, so
    /// merging health and hospitality keeps both receptionists.
    /// </summary>
    public static void AppendHospitality(List<HrOrgDepartmentSeed> d, List<HrOrgPositionSeed> p)
    {
        Dept(d, "HT-FO", "الاستقبال", "Front office");
        Dept(d, "HT-HK", "التدبير المنزلي", "Housekeeping");
        Dept(d, "HT-FB", "الأغذية والمشروبات", "F&B");
        Pos(p, "HT-GM", "مدير فندق", "General manager", "HT-FO", "G2");
        Pos(p, "HT-FO-MGR", "مدير استقبال", "Front office manager", "HT-FO", "G3");
        Pos(p, "HT-REC", "موظف استقبال", "Receptionist", "HT-FO", "G5");
        Pos(p, "HT-HK-SUP", "مشرف HK", "Housekeeping supervisor", "HT-HK", "G4");
        Pos(p, "HT-HK-ATT", "عامل HK", "Room attendant", "HT-HK", "G6");
        Pos(p, "HT-CHEF", "شيف", "Chef", "HT-FB", "G3");
        Pos(p, "HT-WTR", "نادل", "Waiter", "HT-FB", "G6");
    }

    /// <summary>
    /// Pharmacy and laboratory each seed a single department, so every position they add points to
    /// that one code.
    /// </summary>
    public static void AppendPharmacy(List<HrOrgDepartmentSeed> d, List<HrOrgPositionSeed> p)
    {
        Dept(d, "PH-RX", "الوصفات", "Dispensary");
        Pos(p, "PH-PHR", "صيدلي", "Pharmacist", "PH-RX", "G3");
        Pos(p, "PH-TEC", "مساعد صيدلي", "Pharmacy technician", "PH-RX", "G5");
        Pos(p, "PH-CSH", "كاشير صيدلية", "Pharmacy cashier", "PH-RX", "G5");
    }

    public static void AppendLaboratory(List<HrOrgDepartmentSeed> d, List<HrOrgPositionSeed> p)
    {
        Dept(d, "LB-OPS", "تشغيل المختبر", "Lab operations");
        Pos(p, "LB-MGR", "مدير مختبر", "Lab manager", "LB-OPS", "G3");
        Pos(p, "LB-TEC", "فني تحاليل", "Lab technician", "LB-OPS", "G5");
        Pos(p, "LB-PATH", "أخصائي / pathologist", "Pathologist", "LB-OPS", "G2");
        Pos(p, "LB-REC", "مسؤول استلام عينات", "Sample reception", "LB-OPS", "G5");
    }

    /// <summary>
    /// BK-CSH and RTL-CSH are both cashiers, but their codes differ, so combining bakery with
    /// retail yields two cashier positions.
    /// </summary>
    public static void AppendBakery(List<HrOrgDepartmentSeed> d, List<HrOrgPositionSeed> p)
    {
        Dept(d, "BK-PRD", "الإنتاج", "Production");
        Dept(d, "BK-SLS", "مبيعات / كاونتر", "Sales counter");
        Pos(p, "BK-PRD-MGR", "مدير إنتاج", "Production manager", "BK-PRD", "G3");
        Pos(p, "BK-BKR", "خباز", "Baker", "BK-PRD", "G5");
        Pos(p, "BK-CSH", "كاشير", "Cashier", "BK-SLS", "G5");
        Pos(p, "BK-DSP", "موزع / توصيل", "Dispatcher", "BK-SLS", "G5");
    }

    /// <summary>
    /// FD-CHEF and HT-CHEF are separate codes, so food service and hospitality together keep both
    /// chef rows, each under its own kitchen or F&amp;B department.
    /// </summary>
    public static void AppendFoodService(List<HrOrgDepartmentSeed> d, List<HrOrgPositionSeed> p)
    {
        Dept(d, "FD-KIT", "المطبخ", "Kitchen");
        Dept(d, "FD-FOH", "الصالة", "Front of house");
        Pos(p, "FD-CHEF", "شيف", "Chef", "FD-KIT", "G3");
        Pos(p, "FD-COOK", "طباخ", "Cook", "FD-KIT", "G5");
        Pos(p, "FD-SVR", "نادل", "Server", "FD-FOH", "G6");
        Pos(p, "FD-HST", "مضيف", "Host", "FD-FOH", "G5");
    }

    /// <summary>
    /// LOG-DSP does not collide with the TRD-DSP positions from trading. Matching is on the whole
    /// code, not on a prefix.
    /// </summary>
    public static void AppendLogistics(List<HrOrgDepartmentSeed> d, List<HrOrgPositionSeed> p)
    {
        Dept(d, "LOG-OPS", "العمليات", "Operations");
        Dept(d, "LOG-FLT", "الأسطول", "Fleet");
        Pos(p, "LOG-OPS-MGR", "مدير عمليات", "Operations manager", "LOG-OPS", "G3");
        Pos(p, "LOG-DSP", "مراقب dispatch", "Dispatcher", "LOG-OPS", "G4");
        Pos(p, "LOG-DRV", "سائق", "Driver", "LOG-FLT", "G5");
        Pos(p, "LOG-MECH", "فني صيانة أسطول", "Fleet mechanic", "LOG-FLT", "G5");
    }

    public static void AppendEducation(List<HrOrgDepartmentSeed> d, List<HrOrgPositionSeed> p)
    {
        Dept(d, "EDU-ACD", "أكاديمي", "Academic");
        Dept(d, "EDU-ADM", "إدارة المدرسة", "School admin");
        Pos(p, "EDU-PRN", "مدير / Principal", "Principal", "EDU-ADM", "G2");
        Pos(p, "EDU-TCH", "معلم", "Teacher", "EDU-ACD", "G4");
        Pos(p, "EDU-AST", "مساعد معلم", "Teaching assistant", "EDU-ACD", "G6");
        Pos(p, "EDU-REG", "مس registrar", "Registrar", "EDU-ADM", "G4");
    }

    /// <summary>
    /// Finance, legal, agriculture and real estate each add one department, and all of their
    /// positions point to it.
    /// </summary>
    public static void AppendFinance(List<HrOrgDepartmentSeed> d, List<HrOrgPositionSeed> p)
    {
        Dept(d, "FIN-COR", "العمليات المصرفية", "Banking operations");
        Pos(p, "FIN-RM", "مدير علاقات", "Relationship manager", "FIN-COR", "G3");
        Pos(p, "FIN-CR", "محلل ائتمان", "Credit analyst", "FIN-COR", "G4");
        Pos(p, "FIN-TEL", "موظف خدمة عملاء", "Customer service officer", "FIN-COR", "G5");
        Pos(p, "FIN-CMP", "مسؤول امتثال", "Compliance officer", "FIN-COR", "G4");
    }

    public static void AppendLegal(List<HrOrgDepartmentSeed> d, List<HrOrgPositionSeed> p)
    {
        Dept(d, "LAW-PR", "الممارسة", "Practice");
        Pos(p, "LAW-PT", "شريك", "Partner", "LAW-PR", "G2");
        Pos(p, "LAW-ASS", "محامٍ", "Associate", "LAW-PR", "G3");
        Pos(p, "LAW-CLK", "مساعد قانوني", "Legal assistant", "LAW-PR", "G5");
        Pos(p, "LAW-SEC", "سكرتير legal", "Legal secretary", "LAW-PR", "G6");
    }

    /// <summary>
    /// Adds two departments and four positions. The plant manager is graded G2 and sits under
    /// production.
    /// </summary>
    public static void AppendManufacturing(List<HrOrgDepartmentSeed> d, List<HrOrgPositionSeed> p)
    {
        Dept(d, "MFG-PRD", "الإنتاج", "Production");
        Dept(d, "MFG-QA", "الجودة", "Quality");
        Pos(p, "MFG-PLM", "مدير مصنع", "Plant manager", "MFG-PRD", "G2");
        Pos(p, "MFG-SUP", "مشرف خط", "Line supervisor", "MFG-PRD", "G4");
        Pos(p, "MFG-OP", "مشغّل", "Operator", "MFG-PRD", "G5");
        Pos(p, "MFG-QC", "مراقب جودة", "QC inspector", "MFG-QA", "G5");
    }

    public static void AppendAgriculture(List<HrOrgDepartmentSeed> d, List<HrOrgPositionSeed> p)
    {
        Dept(d, "AGR-FLD", "الحقل / المزرعة", "Field");
        Pos(p, "AGR-MGR", "مدير مزرعة", "Farm manager", "AGR-FLD", "G3");
        Pos(p, "AGR-TEC", "فني زراعي", "Agronomist", "AGR-FLD", "G4");
        Pos(p, "AGR-WKR", "عامل", "Farm worker", "AGR-FLD", "G6");
    }

    public static void AppendRealEstate(List<HrOrgDepartmentSeed> d, List<HrOrgPositionSeed> p)
    {
        Dept(d, "RE-SLS", "المبيعات", "Sales");
        Pos(p, "RE-BDM", "مدير تطوير", "BD manager", "RE-SLS", "G3");
        Pos(p, "RE-AGT", "وكيل عقاري", "Sales agent", "RE-SLS", "G4");
        Pos(p, "RE-AST", "مساعد مبيعات", "Sales assistant", "RE-SLS", "G6");
    }

    /// <summary>
    /// Copies rows from EngineeringConsultancyHrCatalog through the same helpers, departments first
    /// and then positions. Its codes therefore get the same first-wins, case-insensitive
    /// deduplication as the literal catalogs. A code already added by another vertical keeps that
    /// earlier row.
    /// </summary>
    public static void AppendEngineeringConsultancy(List<HrOrgDepartmentSeed> d, List<HrOrgPositionSeed> p)
    {
        foreach (var row in EngineeringConsultancyHrCatalog.Departments)
        {
            Dept(d, row.Code, row.NameAr, row.NameEn);
        }

        foreach (var row in EngineeringConsultancyHrCatalog.Positions)
        {
            Pos(p, row.Code, row.NameAr, row.NameEn, row.DepartmentCode, row.JobGrade);
        }
    }

    /// <summary>
    /// All is true for an empty list, so the first department always goes in. A later row whose
    /// code matches ignoring case, such as "trd-sls" after "TRD-SLS", is dropped even if its names
    /// differ. Each call scans the whole list.
    /// </summary>
    private static void Dept(List<HrOrgDepartmentSeed> d, string code, string ar, string en)
    {
        if (d.All(x => !x.Code.Equals(code, StringComparison.OrdinalIgnoreCase)))
        {
            d.Add(new HrOrgDepartmentSeed(code, ar, en));
        }
    }

    /// <summary>
    /// Applies the same rule as Dept to positions only. The department code and grade are stored as
    /// given, without a lookup in the department list. The matching department has to come from the
    /// caller's sequence of Append calls.
    /// </summary>
    private static void Pos(List<HrOrgPositionSeed> p, string code, string ar, string en, string dept, string grade)
    {
        if (p.All(x => !x.Code.Equals(code, StringComparison.OrdinalIgnoreCase)))
        {
            p.Add(new HrOrgPositionSeed(code, ar, en, dept, grade));
        }
    }
}
