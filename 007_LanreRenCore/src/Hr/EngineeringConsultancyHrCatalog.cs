/*
 * Holds fixed seed data for an engineering consultancy's HR structure: a list of departments and a
 * list of positions, each with a code plus Arabic and English names. A position is tied to its
 * department only by its DepartmentCode string, and every such string in the position rows matches
 * a code in the department list. Both lists are static data built once when the class is first
 * used. The class holds no other state or logic.
 */
namespace LanreRen.Core.Hr;

/// <summary>Catalog for engineering-consultancy HR structure seeding.</summary>
public static class EngineeringConsultancyHrCatalog
{
    /// <summary>
    /// A compile-time constant, so its value is copied into every assembly that references it.
    /// Changing it means rebuilding those callers as well.
    /// </summary>
    public const string ActivityCode = "engineering_consulting";

    /// <summary>
    /// Department row. Code is the key that positions refer to, and NameAr and NameEn carry the
    /// Arabic and English labels. As a record it compares by value, so two rows with the same three
    /// strings are equal.
    /// </summary>
    public sealed record Department(string Code, string NameAr, string NameEn);

    /// <summary>
    /// Position row. DepartmentCode must equal some Department.Code for the link to mean anything,
    /// but the record itself does not check this, so new rows must be kept consistent with the
    /// department list by hand. JobGrade is a plain string such as G4 with no range check.
    /// </summary>
    public sealed record Position(
        string Code,
        string NameAr,
        string NameEn,
        string DepartmentCode,
        string JobGrade);

    /// <summary>
    /// The property initializer builds this once, and the same instance is returned on each read.
    /// Every code carries the ENG- prefix, so none matches a baseline code under the
    /// case-insensitive check in HrBaselineCatalog.Append; for example, ENG-ADM and ADM stay
    /// distinct. Codes should stay unique, because a position names its department by code alone.
    /// </summary>
    public static IReadOnlyList<Department> Departments { get; } =
    [
        new("ENG-EXE", "الإدارة التنفيذية للاستشارات", "Executive leadership"),
        new("ENG-PMO", "إدارة المشاريع", "Project management office"),
        new("ENG-ARC", "العمارة والتصميم", "Architecture & design"),
        new("ENG-CIV", "الهندسة المدنية", "Civil engineering"),
        new("ENG-STR", "الهندسة الإنشائية", "Structural engineering"),
        new("ENG-MEP", "MEP — تنسيق الأنظمة", "MEP coordination"),
        new("ENG-MEC", "الميكانيك / HVAC", "Mechanical / HVAC"),
        new("ENG-ELC", "الكهرباء والإضاءة", "Electrical & lighting"),
        new("ENG-PLM", "السباكة والصرف", "Plumbing & drainage"),
        new("ENG-INF", "البنية التحتية", "Infrastructure"),
        new("ENG-LSP", "الحدائق والتنسيق", "Landscape"),
        new("ENG-INT", "التصميم الداخلي", "Interior design"),
        new("ENG-URB", "التخطيط العمراني", "Urban planning"),
        new("ENG-QS", "القياس والتكلفة", "Quantity surveying & cost"),
        new("ENG-CM", "إدارة الإنشاء والمقاولات", "Construction management"),
        new("ENG-SUP", "الإشراف والموقع", "Site supervision"),
        new("ENG-TEN", "المناقصات والعقود", "Tenders & contracts"),
        new("ENG-BIM", "BIM والتنسيق الرقمي", "BIM & digital coordination"),
        new("ENG-TCH", "الاستشارات الفنية", "Technical consultancy"),
        new("ENG-DOC", "المركز الوثائقي", "Document control"),
        new("ENG-ADM", "الدعم الإداري للمكتب", "Practice administration"),
    ];

    /// <summary>
    /// Rows are grouped by department in the same order as Departments. Grades here run from G1 to
    /// G6: the managing director and engineering director rows use G1, every -HD head row uses G2,
    /// and every -AST row uses G6. Position codes have three segments, such as ENG-PM-MGR under
    /// ENG-PMO, while department codes have two. As a result, no position code equals a department
    /// code.
    /// </summary>
    public static IReadOnlyList<Position> Positions { get; } =
    [
        new("ENG-P-MD", "مدير عام المكتب", "Managing director", "ENG-EXE", "G1"),
        new("ENG-P-DIR", "مدير استشارات هندسية", "Engineering director", "ENG-EXE", "G1"),
        new("ENG-P-PRAC", "رئيس ممارسة / Practice lead", "Practice lead", "ENG-EXE", "G2"),
        new("ENG-PM-DIR", "مدير مشاريع (Portfolio)", "Project director", "ENG-PMO", "G2"),
        new("ENG-PM-SR", "مدير مشروع أول", "Senior project manager", "ENG-PMO", "G3"),
        new("ENG-PM-MGR", "مدير مشروع", "Project manager", "ENG-PMO", "G3"),
        new("ENG-PM-APM", "مساعد مدير مشروع", "Assistant project manager", "ENG-PMO", "G4"),
        new("ENG-PM-CO", "منسق مشروع", "Project coordinator", "ENG-PMO", "G5"),
        new("ENG-PM-ADM", "مساعد إداري مشروع", "Project admin assistant", "ENG-PMO", "G6"),
        new("ENG-AR-HD", "رئيس قسم العمارة", "Head of architecture", "ENG-ARC", "G2"),
        new("ENG-AR-SR", "مهندس معماري أول", "Senior architect", "ENG-ARC", "G3"),
        new("ENG-AR-PR", "مهندس معماري", "Architect", "ENG-ARC", "G4"),
        new("ENG-AR-GR", "مهندس معماري مبتدئ", "Graduate architect", "ENG-ARC", "G5"),
        new("ENG-AR-AST", "مساعد معماري / رسام", "Architectural assistant / draftsperson", "ENG-ARC", "G6"),
        new("ENG-CV-HD", "رئيس قسم مدني", "Head of civil", "ENG-CIV", "G2"),
        new("ENG-CV-SR", "مهندس مدني أول", "Senior civil engineer", "ENG-CIV", "G3"),
        new("ENG-CV-EN", "مهندس مدني", "Civil engineer", "ENG-CIV", "G4"),
        new("ENG-CV-GR", "مهندس مدني مبتدئ", "Graduate civil engineer", "ENG-CIV", "G5"),
        new("ENG-CV-AST", "مساعد مهندس مدني", "Civil engineering assistant", "ENG-CIV", "G6"),
        new("ENG-ST-HD", "رئيس قسم إنشائي", "Head of structural", "ENG-STR", "G2"),
        new("ENG-ST-SR", "مهندس إنشائي أول", "Senior structural engineer", "ENG-STR", "G3"),
        new("ENG-ST-EN", "مهندس إنشائي", "Structural engineer", "ENG-STR", "G4"),
        new("ENG-ST-GR", "مهندس إنشائي مبتدئ", "Graduate structural engineer", "ENG-STR", "G5"),
        new("ENG-ST-AST", "مساعد مهندس إنشائي", "Structural engineering assistant", "ENG-STR", "G6"),
        new("ENG-MP-HD", "رئيس قسم MEP", "Head of MEP", "ENG-MEP", "G2"),
        new("ENG-MP-CO", "منسق MEP / BIM", "MEP coordinator", "ENG-MEP", "G4"),
        new("ENG-MC-SR", "مهندس ميكانيك أول", "Senior mechanical engineer", "ENG-MEC", "G3"),
        new("ENG-MC-EN", "مهندس ميكانيك / HVAC", "Mechanical / HVAC engineer", "ENG-MEC", "G4"),
        new("ENG-MC-AST", "مساعد مهندس ميكانيك", "Mechanical engineering assistant", "ENG-MEC", "G6"),
        new("ENG-EL-SR", "مهندس كهرباء أول", "Senior electrical engineer", "ENG-ELC", "G3"),
        new("ENG-EL-EN", "مهندس كهرباء", "Electrical engineer", "ENG-ELC", "G4"),
        new("ENG-EL-AST", "مساعد مهندس كهرباء", "Electrical engineering assistant", "ENG-ELC", "G6"),
        new("ENG-PL-EN", "مهندس سباكة", "Plumbing engineer", "ENG-PLM", "G4"),
        new("ENG-PL-AST", "مساعد مهندس سباكة", "Plumbing assistant", "ENG-PLM", "G6"),
        new("ENG-IF-HD", "رئيس قسم بنية تحتية", "Head of infrastructure", "ENG-INF", "G2"),
        new("ENG-IF-SR", "مهندس بنية تحتية أول", "Senior infrastructure engineer", "ENG-INF", "G3"),
        new("ENG-IF-EN", "مهندس بنية تحتية", "Infrastructure engineer", "ENG-INF", "G4"),
        new("ENG-LS-EN", "مهندس/مصمم landscape", "Landscape designer", "ENG-LSP", "G4"),
        new("ENG-IN-SR", "مصمم داخلي أول", "Senior interior designer", "ENG-INT", "G3"),
        new("ENG-IN-EN", "مصمم داخلي", "Interior designer", "ENG-INT", "G4"),
        new("ENG-UR-EN", "مخطط عمراني", "Urban planner", "ENG-URB", "G4"),
        new("ENG-QS-HD", "رئيس قسم قياس وتكلفة", "Head of QS & cost", "ENG-QS", "G2"),
        new("ENG-QS-SR", "مسّاح كميات أول", "Senior quantity surveyor", "ENG-QS", "G3"),
        new("ENG-QS-EN", "مسّاح كميات", "Quantity surveyor", "ENG-QS", "G4"),
        new("ENG-QS-CE", "مهندس تكلفة", "Cost engineer", "ENG-QS", "G4"),
        new("ENG-CM-MGR", "مدير إنشاء", "Construction manager", "ENG-CM", "G3"),
        new("ENG-CM-EN", "مهندس إنشاء", "Construction engineer", "ENG-CM", "G4"),
        new("ENG-SU-RE", "مهندس مقيم / إشراف", "Resident / site engineer", "ENG-SUP", "G4"),
        new("ENG-SU-INS", "مفتش موقع", "Site inspector", "ENG-SUP", "G5"),
        new("ENG-SU-AST", "مساعد إشراف موقع", "Site supervision assistant", "ENG-SUP", "G6"),
        new("ENG-TN-LE", "مدير مناقصات", "Tender manager", "ENG-TEN", "G3"),
        new("ENG-TN-OF", "مسؤول مناقصات", "Tender officer", "ENG-TEN", "G4"),
        new("ENG-TN-CA", "إدارة عقود / Contract admin", "Contract administrator", "ENG-TEN", "G4"),
        new("ENG-BM-MGR", "مدير BIM", "BIM manager", "ENG-BIM", "G3"),
        new("ENG-BM-CO", "منسق BIM", "BIM coordinator", "ENG-BIM", "G4"),
        new("ENG-BM-TE", "فني BIM / CAD", "BIM / CAD technician", "ENG-BIM", "G6"),
        new("ENG-TC-SR", "استشاري فني أول", "Senior technical consultant", "ENG-TCH", "G3"),
        new("ENG-TC-EN", "استشاري فني", "Technical consultant", "ENG-TCH", "G4"),
        new("ENG-TC-DR", "مراجع تصميم", "Design reviewer", "ENG-TCH", "G4"),
        new("ENG-DC-LE", "مسؤول مركز وثائق", "Document control lead", "ENG-DOC", "G4"),
        new("ENG-DC-OF", "منسق وثائق / Transmittals", "Document controller", "ENG-DOC", "G5"),
        new("ENG-AD-SEC", "سكرتير مكتب هندسي", "Practice secretary", "ENG-ADM", "G5"),
        new("ENG-AD-AST", "مساعد إداري", "Administrative assistant", "ENG-ADM", "G6"),
    ];
}
