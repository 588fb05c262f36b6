/*
 * Holds a fixed demo portfolio of twenty engineering consulting projects, split into a design list
 * and a supervision list, and serialises it into a versioned JSON configuration. The two lists are
 * built once as static get-only properties. AllProjects joins them into a fresh array on every
 * access, and BuildConfigJson reads it to write each record's fields together with the dataset key
 * and the current UTC time. Nothing here is ever mutated, so repeated calls give the same
 * projects, and only the timestamp differs.
 */
using System.Text.Json;

namespace LanreRen.Core.Construction;

public static class EngineeringConsultingDemoPortfolioSeed
{
    public const string ConfigKey = "demoPortfolioV2";
    /// <summary>
    /// Copied into the payload as datasetKey, identifying which fixed dataset the JSON holds.
    /// </summary>
    public const string DatasetKey = "TELRINIA-ENG-DEMO-FY2026-V1";

    /// <summary>
    /// Every field is a plain string, including RibaStage, which holds a stage number as text such
    /// as "2". ProjectType repeats which list a record sits in, "Design" or "Supervision".
    /// </summary>
    public sealed record DemoProject(
        string Code,
        string NameAr,
        string NameEn,
        string Sector,
        string RibaStage,
        string ScenarioRef,
        string ProjectType);

    /// <summary>10 design + 10 supervision projects (20 total).</summary>
    public static IReadOnlyList<DemoProject> AllProjects =>
        DesignProjects.Concat(SupervisionProjects).ToArray();

    /// <summary>
    /// Serialises an anonymous object with no options, so the JSON names are exactly the
    /// identifiers written here (version, datasetKey, generatedAt, projects). Projects follow
    /// AllProjects order, D01 to D10 and then S01 to S10. Because generatedAt is
    /// DateTimeOffset.UtcNow, the output changes with the time of the call.
    /// </summary>
    public static string BuildConfigJson() =>
        JsonSerializer.Serialize(new
        {
            version = 2,
            datasetKey = DatasetKey,
            generatedAt = DateTimeOffset.UtcNow,
            projects = AllProjects.Select(p => new
            {
                code = p.Code,
                nameAr = p.NameAr,
                nameEn = p.NameEn,
                sector = p.Sector,
                ribaStage = p.RibaStage,
                scenarioRef = p.ScenarioRef,
                projectType = p.ProjectType,
            }),
        });

    /// <summary>
    /// This list holds only the design projects; codes run ENG-D01 to ENG-D10 and
    /// must stay unique across both lists.
    /// </summary>
    public static IReadOnlyList<DemoProject> DesignProjects { get; } =
    [
        new DemoProject("ENG-D01", "برج مكاتب الرياض", "Riyadh office tower design", "Commercial", "2", "ENG-DES-001", "Design"),
        new DemoProject("ENG-D02", "مجمع جدة السكني", "Jeddah residential design", "Residential", "1", "ENG-DES-002", "Design"),
        new DemoProject("ENG-D03", "توسعة مستشفى الدمام", "Dammam hospital design", "Healthcare", "3", "ENG-DES-003", "Design"),
        new DemoProject("ENG-D04", "منشأة الخبر الصناعية", "Khobar industrial design", "Industrial", "4", "ENG-DES-004", "Design"),
        new DemoProject("ENG-D05", "مطار تبوك الإقليمي", "Tabuk airport design", "Infrastructure", "5", "ENG-DES-005", "Design"),
        new DemoProject("ENG-D06", "فندق أبها", "Abha hospitality design", "Hospitality", "2", "ENG-DES-006", "Design"),
        new DemoProject("ENG-D07", "حرم جامعة القصيم", "Qassim campus design", "Education", "1", "ENG-DES-007", "Design"),
        new DemoProject("ENG-D08", "محطة معالجة المياه", "Water treatment design", "Utilities", "5", "ENG-DES-008", "Design"),
        new DemoProject("ENG-D09", "مركز البيانات", "Data center design", "Technology", "4", "ENG-DES-009", "Design"),
        new DemoProject("ENG-D10", "تجديد الواجهات", "Facade retrofit design", "Commercial", "6", "ENG-DES-010", "Design"),
    ];

    /// <summary>
    /// Codes run ENG-S01 to ENG-S10 and scenario references run ENG-SUP-001 to ENG-SUP-010. Sectors
    /// mirror the design list index by index, and stage values are only 4 or 5, whereas design
    /// stages span 1 to 6.
    /// </summary>
    public static IReadOnlyList<DemoProject> SupervisionProjects { get; } =
    [
        new DemoProject("ENG-S01", "إشراف برج الأعمال", "Business tower supervision", "Commercial", "4", "ENG-SUP-001", "Supervision"),
        new DemoProject("ENG-S02", "إشراف إسكان جدة", "Jeddah housing supervision", "Residential", "4", "ENG-SUP-002", "Supervision"),
        new DemoProject("ENG-S03", "إشراف المستشفى", "Hospital extension supervision", "Healthcare", "5", "ENG-SUP-003", "Supervision"),
        new DemoProject("ENG-S04", "إشراف المصنع", "Industrial facility supervision", "Industrial", "5", "ENG-SUP-004", "Supervision"),
        new DemoProject("ENG-S05", "إشراف المطار", "Airport works supervision", "Infrastructure", "5", "ENG-SUP-005", "Supervision"),
        new DemoProject("ENG-S06", "إشراف الفندق", "Hospitality works supervision", "Hospitality", "4", "ENG-SUP-006", "Supervision"),
        new DemoProject("ENG-S07", "إشراف الجامعة", "Campus works supervision", "Education", "5", "ENG-SUP-007", "Supervision"),
        new DemoProject("ENG-S08", "إشراف محطة المياه", "Water plant supervision", "Utilities", "5", "ENG-SUP-008", "Supervision"),
        new DemoProject("ENG-S09", "إشراف مركز البيانات", "Data center supervision", "Technology", "4", "ENG-SUP-009", "Supervision"),
        new DemoProject("ENG-S10", "إشراف الواجهات", "Facade works supervision", "Commercial", "5", "ENG-SUP-010", "Supervision"),
    ];
}
