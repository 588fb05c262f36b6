/*
 * Adds a commerce reception entry to a menu list for trading, retail, wholesale, general trading
 * and construction activities, unless a health, bakery, automotive or hotel pack already claims
 * the same code. Apply edits the caller's list in place, and it runs only after Applies and the
 * other packs' checks have let the code through.
 */
using LanreRen.Core.Automotive;
using LanreRen.Core.Bakery;
using LanreRen.Core.Health;
using LanreRen.Core.Hospitality;

namespace LanreRen.Core.Activity;

/// <summary>
/// Commerce operational intake/control layouts (trading, retail, wholesale, general_trading, construction).
/// </summary>
public static class CommerceOperationalShellCapability
{
    public const string ReceptionMenuId = "commerce_reception";
    public const string BillingMenuId = "commerce_billing";
    public const string ProcurementMenuId = "commerce_procurement";
    public const string StoresMenuId = "commerce_stores";
    public const string CounterMenuId = "commerce_counter_pos";

    /// <summary>
    /// Holds canonical codes, so Applies must resolve input through the taxonomy before looking it
    /// up here.
    /// </summary>
    private static readonly HashSet<string> CommerceOpsCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "trading",
        "retail",
        "wholesale",
        "general_trading",
        "construction",
    };

    public static bool Applies(string? activityCode)
    {
        var code = ActivityTaxonomy.Normalize(activityCode);
        if (code.Length == 0)
        {
            return false;
        }

        code = ActivityTaxonomy.Resolve(code).Code;
        return CommerceOpsCodes.Contains(code);
    }

    /// <summary>Codes where health/bakery/automotive/hotel packs already own intake or control.</summary>
    public static bool SkippedByOtherDemo(string? activityCode)
        => HealthOperationalShellCapability.Applies(activityCode)
           || BakeryOperationalShellCapability.Applies(activityCode)
           || AutomotiveOperationalShellCapability.Applies(activityCode)
           || HotelOperationalShellCapability.Applies(activityCode);

    /// <summary>
    /// Order matters: legacy role_* entries are removed before the finance position is found, so
    /// the index is taken on the already-shortened list. Example: ["home","role_billing","finance"]
    /// becomes ["home","commerce_reception","finance"].
    /// </summary>
    public static void Apply(List<string> menus, string? activityCode)
    {
        if (!Applies(activityCode) || SkippedByOtherDemo(activityCode))
        {
            return;
        }

        // Avoid legacy role_* menus colliding with commerce_* shells.
        menus.RemoveAll(m =>
            m.Equals("role_reception", StringComparison.OrdinalIgnoreCase) ||
            m.Equals("role_billing", StringComparison.OrdinalIgnoreCase) ||
            m.Equals("role_procurement", StringComparison.OrdinalIgnoreCase) ||
            m.Equals("role_stores", StringComparison.OrdinalIgnoreCase) ||
            m.Equals("role_counter", StringComparison.OrdinalIgnoreCase));

        // Uses the first finance entry; if there is none, the new menu goes to the end.
        var insertAt = menus.FindIndex(m => m.Equals("finance", StringComparison.OrdinalIgnoreCase));
        if (insertAt < 0)
        {
            insertAt = menus.Count;
        }

        // The presence check ignores case, so calling Apply twice leaves only one reception entry.
        if (!menus.Contains(ReceptionMenuId, StringComparer.OrdinalIgnoreCase))
        {
            menus.Insert(insertAt, ReceptionMenuId);
            insertAt++;
        }
    }
}
