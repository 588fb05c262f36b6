/*
 * Checks company ownership for handlers that read or write rows outside the automatic query
 * filters. IsVisible decides whether a row belongs to the active company, and StampOrThrow fills
 * in or checks a row's company before a write. Both return early when BypassQueryFilters is set.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Security;

/// <summary>
/// Company visibility and write helpers mirroring entity query filters for imperative handlers.
/// </summary>
public static class CompanyScope
{
    public static bool IsVisible(Guid rowCompanyId, TenantContext tenant)
    {
        if (tenant.BypassQueryFilters)
            return true;

        return tenant.CompanyId is { } companyId && rowCompanyId == companyId;
    }

    public static void StampOrThrow(Guid currentCompanyId, Action<Guid> setCompanyId, TenantContext tenant)
    {
        if (tenant.BypassQueryFilters)
            return;

        if (tenant.CompanyId is not { } activeCompanyId)
        {
            throw new InvalidOperationException(
                "Company context is required to create or mutate company-scoped data. Switch company context first.");
        }

        // An unset company id is treated as a new row and is stamped with the active company
        // through the callback. A set id that matches the active company passes without change.
        if (currentCompanyId == Guid.Empty)
        {
            setCompanyId(activeCompanyId);
            return;
        }

        if (currentCompanyId != activeCompanyId)
        {
            throw new InvalidOperationException(
                "Cannot write data for a company outside the current operating context.");
        }
    }
}
