/*
 * Rewrites a sidebar menu list for activities that have no dedicated demo shell, swapping the
 * generic sales, purchasing, inventory and pos menus for role workspaces. SkippedByDedicatedDemo
 * asks five vertical shell capabilities whether they claim the code. Applies also requires at
 * least one generic menu to be present. Apply changes the caller's list in place, and only when
 * Applies is true. It inserts role ids just before "finance", or appends them when that menu is
 * absent, in the fixed order reception, procurement, stores, billing, counter.
 */
namespace LanreRen.Core.Activity;

using LanreRen.Core.Automotive;
using LanreRen.Core.Bakery;
using LanreRen.Core.Health;
using LanreRen.Core.Hospitality;

/// <summary>
/// Role-first Core cockpits (reception, procurement, stores, etc.) must not appear on activities that
/// already have a dedicated ops demo shell (pharmacy, logistics, agriculture, etc.).
/// </summary>
public static class FleetRoleWorkspaceShellCapability
{
    public const string ReceptionMenuId = "role_reception";
    public const string BillingMenuId = "role_billing";
    public const string ProcurementMenuId = "role_procurement";
    public const string StoresMenuId = "role_stores";
    public const string CounterMenuId = "role_counter";

    /// <summary>
    /// Case-insensitive, so "Sales" or "POS" are removed just as Apply matches them.
    /// </summary>
    private static readonly HashSet<string> HiddenGenericMenuSet = new(StringComparer.OrdinalIgnoreCase)
    {
        "sales", "purchasing", "inventory", "pos",
    };

    /// <summary>
    /// Returns true as soon as any one of the five capabilities claims the code.
    /// </summary>
    public static bool SkippedByDedicatedDemo(string activityCode)
    {
        return HealthOperationalShellCapability.Applies(activityCode)
               || BakeryOperationalShellCapability.Applies(activityCode)
               || AutomotiveOperationalShellCapability.Applies(activityCode)
               || HotelOperationalShellCapability.Applies(activityCode)
               || CommerceOperationalShellCapability.Applies(activityCode);
    }

    public static bool Applies(string activityCode, IReadOnlyList<string> menus)
    {
        if (SkippedByDedicatedDemo(activityCode))
        {
            return false;
        }

        // A list with none of the four generic menus is left alone, so role menus are never added
        // where nothing is replaced.
        return menus.Any(m =>
            m.Equals("sales", StringComparison.OrdinalIgnoreCase)
            || m.Equals("purchasing", StringComparison.OrdinalIgnoreCase)
            || m.Equals("inventory", StringComparison.OrdinalIgnoreCase)
            || m.Equals("pos", StringComparison.OrdinalIgnoreCase));
    }

    public static void Apply(List<string> menus, string activityCode)
    {
        if (!Applies(activityCode, menus))
        {
            return;
        }

        // These flags must be read before RemoveAll below, which deletes the entries they test.
        var hasSales = menus.Any(m => m.Equals("sales", StringComparison.OrdinalIgnoreCase));
        var hasPurchasing = menus.Any(m => m.Equals("purchasing", StringComparison.OrdinalIgnoreCase));
        var hasInventory = menus.Any(m => m.Equals("inventory", StringComparison.OrdinalIgnoreCase));
        var hasPos = menus.Any(m => m.Equals("pos", StringComparison.OrdinalIgnoreCase));

        menus.RemoveAll(m => HiddenGenericMenuSet.Contains(m));

        // Example: ["home","sales","inventory","finance"] becomes ["home","finance"] and insertAt
        // is 1. The result is ["home","role_reception","role_stores","role_billing","finance"].
        var insertAt = menus.FindIndex(m => m.Equals("finance", StringComparison.OrdinalIgnoreCase));
        if (insertAt < 0)
        {
            insertAt = menus.Count;
        }

        // Reception is added whenever Apply proceeds, whichever generic menus were present. A role
        // id already in the list is not added twice.
        if (!menus.Contains(ReceptionMenuId, StringComparer.OrdinalIgnoreCase))
        {
            menus.Insert(insertAt, ReceptionMenuId);
            // Each insert advances insertAt, so the next role lands after this one and the fixed
            // order is kept.
            insertAt++;
        }

        if (hasPurchasing && !menus.Contains(ProcurementMenuId, StringComparer.OrdinalIgnoreCase))
        {
            menus.Insert(insertAt, ProcurementMenuId);
            insertAt++;
        }

        if (hasInventory && !menus.Contains(StoresMenuId, StringComparer.OrdinalIgnoreCase))
        {
            menus.Insert(insertAt, StoresMenuId);
            insertAt++;
        }

        if (hasSales && !menus.Contains(BillingMenuId, StringComparer.OrdinalIgnoreCase))
        {
            menus.Insert(insertAt, BillingMenuId);
            insertAt++;
        }

        if (hasPos && !menus.Contains(CounterMenuId, StringComparer.OrdinalIgnoreCase))
        {
            menus.Insert(insertAt, CounterMenuId);
        }
    }
}
