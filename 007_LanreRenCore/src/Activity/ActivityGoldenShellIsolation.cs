/*
 * Lighter counterpart to the dedicated shell. It decides whether an activity gets the minimal
 * horizontal shell and strips only project chrome. RequiresMinimalHorizontalShell returns false
 * whenever the strict shell applies, so an activity never gets both. It then excludes construction
 * and services before checking ten isolation capabilities. ApplyMinimalShell removes the
 * "projects" menu and master tab, PRJ- screens and the exact screen MA-PRJ.
 */
using LanreRen.Core.Automotive;
using LanreRen.Core.Bakery;
using LanreRen.Core.Commerce;
using LanreRen.Core.Education;
using LanreRen.Core.Health;
using LanreRen.Core.Hospitality;
using LanreRen.Core.Pos;
using LanreRen.Core.RealEstate;
using LanreRen.Core.Services;

namespace LanreRen.Core.Activity;

/// <summary>
/// Minimal horizontal menu for golden-pattern activities without a dedicated bootstrap screen.
/// Hides generic commerce/logistics chrome only (never grants module access).
/// </summary>
public static class ActivityGoldenShellIsolation
{
    private static readonly string[] HiddenMenus =
        ["projects"];

    private static readonly HashSet<string> HiddenMenuSet = new(HiddenMenus, StringComparer.OrdinalIgnoreCase);

    public static bool RequiresMinimalHorizontalShell(string? activityCode)
    {
        if (string.IsNullOrWhiteSpace(activityCode))
        {
            return false;
        }

        // The strict shell takes precedence and ApplyDedicatedShell already hides projects, so the
        // minimal shell is skipped.
        if (ActivityDedicatedShellIsolation.RequiresStrictHorizontalShell(activityCode))
        {
            return false;
        }

        var normalized = ActivityTaxonomy.Normalize(activityCode);
        // The same construction and services exclusion as the strict shell, applied to the
        // normalized code.
        if (ActivityOperationalBlueprint.IsConstructionFamily(normalized) ||
            string.Equals(normalized, "services", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Any one of these dedicated capabilities qualifies; each receives the raw code.
        return BakeryIsolationCapability.IsDedicated(activityCode) ||
               AutomotiveIsolationCapability.IsDedicated(activityCode) ||
               HotelPmsCapability.IsDedicated(activityCode) ||
               HealthClinicalCapability.IsDedicated(activityCode) ||
               PharmacyCapability.IsDedicated(activityCode) ||
               PosIsolationCapability.IsDedicated(activityCode) ||
               ManufacturingIsolationCapability.IsDedicated(activityCode) ||
               EducationIsolationCapability.IsDedicated(activityCode) ||
               RealEstateMarketingCapability.IsDedicated(activityCode) ||
               AccountingFirmCapability.IsDedicated(activityCode);
    }

    public static void ApplyMinimalShell(List<string> menus, List<string> masters, List<string> screens)
    {
        menus.RemoveAll(m => HiddenMenuSet.Contains(m));
        masters.RemoveAll(m => string.Equals(m, "projects", StringComparison.OrdinalIgnoreCase));
        // Unlike the dedicated shell, MA-PRJ is matched exactly here, so "MA-PRJX" is kept; blank
        // entries are also kept.
        screens.RemoveAll(
            s => !string.IsNullOrWhiteSpace(s) &&
                 (s.StartsWith("PRJ-", StringComparison.OrdinalIgnoreCase) ||
                  string.Equals(s, "MA-PRJ", StringComparison.OrdinalIgnoreCase)));
    }
}
