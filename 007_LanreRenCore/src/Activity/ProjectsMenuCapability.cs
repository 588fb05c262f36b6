/*
 * Decides whether Projects menus are live by resolving the activity code to its taxonomy code. It
 * accepts services, any construction-family code, contractor, engineering or
 * engineering_consulting.
 */
namespace LanreRen.Core.Activity;

/// <summary>
/// Whether Projects / construction UI & menus are live for this activity (matches <see cref="ProjectsModulePolicy.IsLive"/>).
/// </summary>
public static class ProjectsMenuCapability
{
    public static bool IsLive(string? activityCode)
    {
        // Matching uses the resolved taxonomy code, not the raw input, and every comparison
        // ignores case.
        var taxonomyCode = ActivityTaxonomy.Resolve(activityCode).Code;
        if (string.Equals(taxonomyCode, "services", StringComparison.OrdinalIgnoreCase)) return true;
        if (ActivityOperationalBlueprint.IsConstructionFamily(taxonomyCode)) return true;
        return string.Equals(taxonomyCode, "contractor", StringComparison.OrdinalIgnoreCase)
            || string.Equals(taxonomyCode, "engineering", StringComparison.OrdinalIgnoreCase)
            || string.Equals(taxonomyCode, "engineering_consulting", StringComparison.OrdinalIgnoreCase);
    }
}
