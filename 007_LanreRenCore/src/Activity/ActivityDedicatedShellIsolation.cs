/*
 * Decides whether an activity gets the strict horizontal shell, and removes generic menus, master
 * tabs and screens from three caller-owned lists in place. RequiresStrictHorizontalShell checks
 * finance dedication first, then excludes construction-family and services activities, then defers
 * to ActivityDedicatedRegistry. ApplyDedicatedShell mutates the lists. POS-dedicated activities
 * and "d2c" keep the pos and inventory menus, and POS-dedicated activities also keep POS- screens.
 * Screens the registry says the activity owns survive whatever their prefix.
 */
using LanreRen.Core.Finance;
using LanreRen.Core.Pos;

namespace LanreRen.Core.Activity;

/// <summary>
/// Strict horizontal-menu isolation for dedicated activity tiles.
/// Hides generic commerce/logistics chrome while keeping the activity cycle screens.
/// </summary>
public static class ActivityDedicatedShellIsolation
{
    public static readonly string[] HiddenShellMenus = ["sales", "purchasing", "inventory", "pos", "projects"];

    /// <summary>
    /// Built once from HiddenShellMenus when the type initializes, so menu lookups ignore case.
    /// </summary>
    private static readonly HashSet<string> HiddenShellMenuSet = new(HiddenShellMenus, StringComparer.OrdinalIgnoreCase);

    private static readonly string[] HiddenMasterTabs =
        ["projects", "products", "itemcategories", "units", "warehouses", "suppliers"];

    private static readonly string[] HiddenScreenPrefixes = ["SA-", "PU-", "ST-", "POS-", "PRJ-", "MA-PRJ"];

    public static bool RequiresStrictHorizontalShell(string? activityCode)
    {
        if (string.IsNullOrWhiteSpace(activityCode))
        {
            return false;
        }

        // Finance-dedicated codes are accepted before normalization, so they get the strict shell
        // even if they would normalize to construction or services.
        if (FinanceGroupCapability.IsDedicated(activityCode))
        {
            return true;
        }

        var normalized = ActivityTaxonomy.Normalize(activityCode);
        // Construction-family and services activities keep the full shell even when the registry
        // lists them as dedicated.
        if (ActivityOperationalBlueprint.IsConstructionFamily(normalized) ||
            string.Equals(normalized, "services", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // The registry receives the raw code, not the normalized one.
        return ActivityDedicatedRegistry.IsDedicatedShell(activityCode);
    }

    public static void ApplyDedicatedShell(
        List<string> menus,
        List<string> masters,
        List<string> screens,
        string? activityCode = null)
    {
        var posVertical = PosIsolationCapability.IsDedicated(activityCode);
        // "d2c" is matched against the raw code, ignoring case and without normalization.
        var keepsInventoryBridge =
            posVertical ||
            string.Equals(activityCode, "d2c", StringComparison.OrdinalIgnoreCase);

        // With the bridge kept, only sales, purchasing and projects are removed and pos and
        // inventory stay; otherwise all five hidden menus are removed.
        menus.RemoveAll(
            m => HiddenShellMenuSet.Contains(m) &&
                 (!keepsInventoryBridge ||
                  (!m.Equals("pos", StringComparison.OrdinalIgnoreCase) &&
                   !m.Equals("inventory", StringComparison.OrdinalIgnoreCase))));

        foreach (var tab in HiddenMasterTabs)
        {
            masters.RemoveAll(m => string.Equals(m, tab, StringComparison.OrdinalIgnoreCase));
        }

        screens.RemoveAll(
            s =>
            {
                // Blank entries are left in the list rather than filtered.
                if (string.IsNullOrWhiteSpace(s))
                {
                    return false;
                }

                // Ownership is checked before the prefixes, so an owned screen such as one
                // starting "SA-" survives.
                if (ActivityDedicatedRegistry.OwnsCycleScreen(activityCode, s))
                {
                    return false;
                }

                // Entries are prefixes, so "MA-PRJ" also removes any screen that merely starts
                // with it.
                foreach (var prefix in HiddenScreenPrefixes)
                {
                    // A POS vertical skips only the POS- prefix; its other hidden prefixes still
                    // apply.
                    if (posVertical && prefix.Equals("POS-", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    if (s.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }

                return false;
            });
    }
}
