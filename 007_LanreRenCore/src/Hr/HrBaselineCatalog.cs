/*
 * Adds a fixed set of general departments and positions to lists the caller supplies, skipping any
 * code already present under a case-insensitive match. Existing entries and their names are kept,
 * so a second call adds nothing.
 */
namespace LanreRen.Core.Hr;

/// <summary>Universal HQ baseline — appended to the given lists without overwriting entries whose codes already exist.</summary>
public static class HrBaselineCatalog
{
    /// <summary>
    /// Both lists must be non-null, and their existing entries need non-null codes, because each
    /// check calls Code.Equals on them. Dept and Pos are local functions that capture the two
    /// lists. New entries go to the end in call order, departments first, though Pos never consults
    /// the department list.
    /// </summary>
    public static void Append(
        List<HrOrgDepartmentSeed> departments,
        List<HrOrgPositionSeed> positions)
    {
        Dept("ADM", "الإدارة العامة", "General administration");
        Dept("FIN", "المالية", "Finance");
        Dept("HR", "الموارد البشرية", "Human resources");
        Dept("IT", "تقنية المعلومات", "Information technology");

        Pos("COR-MGR", "مدير عام", "General manager", "ADM", "G1");
        Pos("COR-OPS", "مدير عمليات", "Operations manager", "ADM", "G2");
        Pos("COR-SEC", "سكرتير تنفيذي", "Executive secretary", "ADM", "G5");
        Pos("FIN-ACC", "محاسب", "Accountant", "FIN", "G3");
        Pos("FIN-CTL", "مراقب مالي", "Financial controller", "FIN", "G2");
        Pos("FIN-CLK", "مساعد محاسبة", "Accounting assistant", "FIN", "G5");
        Pos("HR-MGR", "مدير موارد بشرية", "HR manager", "HR", "G3");
        Pos("HR-OF", "مسؤول موارد بشرية", "HR officer", "HR", "G4");
        Pos("IT-ADM", "مسؤول نظم", "Systems administrator", "IT", "G4");

        void Dept(string code, string ar, string en)
        {
            // Example: if the list already has an entry with code "hr" and other names, Dept("HR",
            // ...) adds nothing and the caller's names stay.
            if (departments.All(d => !d.Code.Equals(code, StringComparison.OrdinalIgnoreCase)))
            {
                departments.Add(new HrOrgDepartmentSeed(code, ar, en));
            }
        }

        void Pos(string code, string ar, string en, string dept, string grade)
        {
            if (positions.All(p => !p.Code.Equals(code, StringComparison.OrdinalIgnoreCase)))
            {
                positions.Add(new HrOrgPositionSeed(code, ar, en, dept, grade));
            }
        }
    }
}

public sealed record HrOrgDepartmentSeed(
    string Code,
    string NameAr,
    string NameEn);
