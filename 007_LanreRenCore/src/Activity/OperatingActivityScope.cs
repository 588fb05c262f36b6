/*
 * Writes and checks the activity code that ties a shared row to one operating activity of the
 * tenant. Stamp fills only a blank code. IsVisible hides rows from other activities and rows with
 * no code. StampOrThrow wraps Stamp with a bypass and with a rule for tenants that have no
 * operating activity.
 */
namespace LanreRen.Core.Activity;

using LanreRen.BuildingBlocks;

/// <summary>Stamps and filters activity_code on shared operational rows (activity-only isolation).</summary>
public static class OperatingActivityScope
{
    public static void Stamp(IOperatingActivityScoped row, TenantContext tenant)
    {
        var operating = tenant.OperatingActivityCode;
        if (string.IsNullOrEmpty(operating))
        {
            return;
        }

        // An existing code is never overwritten, so a row keeps the activity it was created under.
        if (string.IsNullOrWhiteSpace(row.ActivityCode))
        {
            row.ActivityCode = operating.Trim();
        }
    }

    public static bool IsVisible(string? rowActivityCode, TenantContext tenant)
    {
        // Bypass makes every row visible, including rows with no code.
        if (tenant.BypassQueryFilters)
        {
            return true;
        }

        if (string.IsNullOrWhiteSpace(tenant.OperatingActivityCode))
        {
            return false;
        }

        // Rows with no code stay hidden from every activity unless filters are bypassed.
        if (string.IsNullOrWhiteSpace(rowActivityCode))
        {
            return false;
        }

        return string.Equals(rowActivityCode.Trim(), tenant.OperatingActivityCode.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Throws when no operating activity is resolved (prevents NULL cross-industry rows).</summary>
    public static void StampOrThrow(IOperatingActivityScoped row, TenantContext tenant)
    {
        // Under bypass the row is neither stamped nor checked.
        if (tenant.BypassQueryFilters)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(tenant.OperatingActivityCode))
        {
            // Without a tenant activity, a row that already carries an official, registered code
            // is accepted unchanged; any other row throws.
            if (!string.IsNullOrWhiteSpace(row.ActivityCode)
                && ActivityTaxonomy.IsOfficial(row.ActivityCode)
                && OperatingActivityZeroLeakagePolicy.IsActivityRegistered(row.ActivityCode))
            {
                return;
            }

            throw new InvalidOperationException(
                "Operating activity is required to create shared operational data (zero-leakage policy). " +
                "Send X-Activity-Code or set branch industry.");
        }

        Stamp(row, tenant);
        if (string.IsNullOrWhiteSpace(row.ActivityCode))
        {
            throw new InvalidOperationException("ActivityCode stamp failed for shared operational row.");
        }
    }
}
