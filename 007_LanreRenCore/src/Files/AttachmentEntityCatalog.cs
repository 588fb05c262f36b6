/*
 * Defines the fixed set of entity names that attachments may link to, split into cross-sector
 * masters and sector records, with a membership check and per-sector suggestions. RecommendedFor
 * maps each vertical to a short ordered list. None and any unlisted kind both get Party then
 * Product, and Automotive is the only kind that gets the vehicle entity.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Files;

/// <summary>كتالوج أسماء الكيانات المرتبطة بالمرفقات العموديّة والأساسيّة.</summary>
public static class AttachmentEntityCatalog
{
    public const string Party = "party";
    public const string Invoice = "invoice";
    public const string Product = "product";
    public const string Company = "company";
    public const string Project = "project";
    public const string Asset = "asset";
    public const string Employee = "employee";
    public const string AutomotiveVehicle = "automotive.vehicle";
    public const string EngineeringQuestionnaire = "engineering.questionnaire";

    /// <summary>الكيانات الأساسيّة عبر القطاعات (عقد/صورة/مستند شائع).</summary>
    public static readonly string[] CoreMasters =
    [
        Party,
        Invoice,
        Product,
        Company
    ];

    /// <summary>سجلات قطاعيّة مدعومة من السيرفر الموحّد.</summary>
    public static readonly string[] VerticalRecords =
    [
        Project,
        Asset,
        Employee,
        AutomotiveVehicle,
        EngineeringQuestionnaire
    ];

    /// <summary>
    /// Static initializers run in textual order, so All must stay below both arrays; if moved above
    /// them, it would read null. It holds nine names, with the core masters first.
    /// </summary>
    public static readonly string[] All = CoreMasters.Concat(VerticalRecords).ToArray();

    /// <summary>
    /// Blank input is rejected before normalizing. Otherwise the name is trimmed, lower-cased and
    /// matched ordinally, so " Automotive.Vehicle " is allowed but "vehicle" is not.
    /// </summary>
    public static bool IsAllowed(string entity) =>
        !string.IsNullOrWhiteSpace(entity) &&
        All.Contains(entity.Trim().ToLowerInvariant(), StringComparer.Ordinal);

    /// <summary>الكيانات الموصى بها بالشاشة الرئيسيّة للقطاع.</summary>
    public static IReadOnlyList<string> RecommendedFor(OperationalVerticalKind vertical) =>
        vertical switch
        {
            OperationalVerticalKind.Pos or OperationalVerticalKind.Bakery or OperationalVerticalKind.PharmaWholesale or OperationalVerticalKind.Commerce =>
                [Product, Party],
            OperationalVerticalKind.Automotive => [AutomotiveVehicle, Product],
            OperationalVerticalKind.Project or OperationalVerticalKind.Hospitality or OperationalVerticalKind.RealEstate =>
                [Asset, Project, Product],
            OperationalVerticalKind.Health or OperationalVerticalKind.Services =>
                [Party, Product],
            OperationalVerticalKind.None => [Party, Product],
            _ => [Party, Product]
        };
}
