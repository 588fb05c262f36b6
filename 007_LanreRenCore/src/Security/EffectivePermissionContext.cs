/*
 * Narrows the grants of a user's role memberships to those that apply under the active company and
 * branch, then authorizes document actions against that set. Build returns an empty grant list
 * when the tenant has no user, the user has no memberships, or DataScope denies the company or
 * branch. Authorize passes the context's grants to the supplied evaluator.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Identity;

namespace LanreRen.Core.Security;

/// <summary>
/// Resolved grants and membership slice for one principal under the active company/branch tenant.
/// </summary>
public sealed class EffectivePermissionContext
{
    public required IReadOnlyList<UserRole> Memberships { get; init; }
    public required IReadOnlyList<PermissionGrant> Grants { get; init; }
}

public static class EffectivePermissionEngine
{
    public static EffectivePermissionContext Build(
        TenantContext tenant,
        IReadOnlyList<UserRole> memberships,
        IReadOnlyList<PermissionGrant> grantsForMemberRoles)
    {
        if (tenant.UserId is null || memberships.Count == 0)
        {
            return new EffectivePermissionContext
            {
                Memberships = memberships,
                Grants = Array.Empty<PermissionGrant>()
            };
        }

        // Without an active company, the role of every membership counts, whatever its company or
        // branch.
        if (tenant.CompanyId is not { } companyId)
        {
            var roleIds = memberships.Select(m => m.RoleId).Distinct().ToHashSet();
            return new EffectivePermissionContext
            {
                Memberships = memberships,
                Grants = grantsForMemberRoles.Where(g => roleIds.Contains(g.RoleId)).ToList()
            };
        }

        if (!DataScope.CanAccessCompany(memberships, grantsForMemberRoles, companyId))
        {
            return new EffectivePermissionContext
            {
                Memberships = memberships,
                Grants = Array.Empty<PermissionGrant>()
            };
        }

        // A membership applies when it has no company or matches the active one, and when either
        // the tenant or the membership has no branch, or both branches match. For example, with
        // tenant branch B1, memberships for branch null or B1 are kept and one scoped to B2 is
        // dropped.
        var applicableRoleIds = memberships
            .Where(m => m.CompanyId is null || m.CompanyId == companyId)
            .Where(m => tenant.BranchId is null || m.BranchId is null || m.BranchId == tenant.BranchId)
            .Select(m => m.RoleId)
            .Distinct()
            .ToHashSet();

        if (tenant.BranchId is { } branchInScope &&
            !DataScope.CanAccessBranch(memberships, grantsForMemberRoles, companyId, branchInScope))
        {
            return new EffectivePermissionContext
            {
                Memberships = memberships,
                Grants = Array.Empty<PermissionGrant>()
            };
        }

        return new EffectivePermissionContext
        {
            Memberships = memberships,
            Grants = grantsForMemberRoles.Where(g => applicableRoleIds.Contains(g.RoleId)).ToList()
        };
    }

    public static bool Authorize(
        EffectivePermissionContext context,
        PermissionEvaluator evaluator,
        string docType,
        string action) =>
        evaluator.Authorize(context.Grants, docType, action);
}
