/*
 * Decides whether an activity code turns on the dedicated Education app and returns one of two
 * fixed notes accordingly. The three public arrays hold fixed table names. IsDedicated resolves
 * the code through ActivityTaxonomy and accepts the pilot codes, or any education-category node
 * whose parent chain reaches "school".
 */
using LanreRen.Core.Activity;
using LanreRen.Core.Services;

namespace LanreRen.Core.Education;

/// <summary>
/// Education dedicated-app gates — own domain tables; integrates with Core via /v1/services and invoices.
/// </summary>
public static class EducationIsolationCapability
{
    public static readonly string[] OwnedTableNames =
    [
        "crm_leads",
        "orders",
        "project_timesheets",
        "parties"
    ];

    public static readonly string[] CoreIntegrationTables =
    [
        "invoices",
        "payments",
        "employees"
    ];

    public static readonly string[] ForbiddenOperationalSources =
    [
        "hotel_reservations", "health_encounters", "automotive_vehicles", "products"
    ];

    private static readonly HashSet<string> PilotCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "school",
        "university"
    };

    public static bool IsDedicated(string? activityCode)
    {
        if (string.IsNullOrWhiteSpace(activityCode))
        {
            return false;
        }

        var node = ActivityTaxonomy.Resolve(activityCode);
        // A code that resolves to "construction" while the projects/services check treats it as
        // dedicated is never treated as education.
        if (ProjectsServicesIsolationCapability.IsDedicated(node.Code) && string.Equals(node.Code, "construction", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // "school" and "university" count directly, whatever their category.
        if (PilotCodes.Contains(node.Code))
        {
            return true;
        }

        if (!string.Equals(node.Category, "education", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Walks up the parents from the resolved code and succeeds on reaching "school", e.g.
        // child → school gives true. A chain that ends at a node with no parent and never passes
        // school gives false.
        var cur = node.Code;
        while (true)
        {
            if (string.Equals(cur, "school", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            var n = ActivityTaxonomy.Resolve(cur);
            if (string.IsNullOrWhiteSpace(n.Parent))
            {
                return false;
            }

            cur = n.Parent!;
        }
    }
}

public static class EducationDomainGate
{
    public static string IsolationNote(string? activityCode) =>
        EducationIsolationCapability.IsDedicated(activityCode)
            ? "Enrollment and billing via /v1/services + Core invoices — not generic commerce catalog UX."
            : "Education pack not active.";
}
