using System.Linq.Expressions;
using LanreRen.BuildingBlocks;
using LanreRen.Core.Identity;

namespace LanreRen.Core.Security;

/// <summary>
/// Company and branch scoping for queries and single rows, on top of the tenant filter of the
/// DbContext. Bypassing query filters bypasses these scopes too; with no active company nothing is
/// visible (as <see cref="CompanyScope"/>).
/// <list type="bullet">
/// <item>Company scope: rows of the active company.</item>
/// <item>Books scope: company scope, and with an active branch only that branch's rows plus the
/// company-level rows (no branch).</item>
/// <item>Commercial scope: company scope, and with an active branch only that branch's
/// documents.</item>
/// </list>
/// With no active branch the books and commercial scopes keep every branch of the company.
/// </summary>
public static class DataScope
{
    public static IQueryable<T> ApplyCompany<T>(
        this IQueryable<T> query,
        TenantContext tenant,
        Expression<Func<T, Guid?>> company)
    {
        if (tenant.BypassQueryFilters)
            return query;
        if (tenant.CompanyId is not { } companyId)
            return query.Where(_ => false);
        return query.Where(EqualTo(company, companyId));
    }

    public static IQueryable<T> ApplyBooks<T>(
        this IQueryable<T> query,
        TenantContext tenant,
        Expression<Func<T, Guid?>> company,
        Expression<Func<T, Guid?>> branch)
    {
        var scoped = query.ApplyCompany(tenant, company);
        if (tenant.BypassQueryFilters || tenant.BranchId is not { } branchId)
            return scoped;
        return scoped.Where(EqualToOrNull(branch, branchId));
    }

    public static IQueryable<T> ApplyCommercial<T>(
        this IQueryable<T> query,
        TenantContext tenant,
        Expression<Func<T, Guid?>> company,
        Expression<Func<T, Guid?>> branch)
    {
        var scoped = query.ApplyCompany(tenant, company);
        if (tenant.BypassQueryFilters || tenant.BranchId is not { } branchId)
            return scoped;
        return scoped.Where(EqualTo(branch, branchId));
    }

    /// <summary>The single-row form of the books scope: true when the row is not visible.</summary>
    public static bool OutsideBooks(Guid? companyId, Guid? branchId, TenantContext tenant)
    {
        if (tenant.BypassQueryFilters)
            return false;
        if (tenant.CompanyId is not { } activeCompany || companyId != activeCompany)
            return true;
        return tenant.BranchId is { } activeBranch && branchId is not null && branchId != activeBranch;
    }

    /// <summary>
    /// A company is reachable through a membership for it (or for every company) whose role grants
    /// at least one allow.
    /// </summary>
    public static bool CanAccessCompany(
        IEnumerable<UserRole> memberships,
        IEnumerable<PermissionGrant> grants,
        Guid companyId) =>
        HasAllowingRole(memberships.Where(m => m.CompanyId is null || m.CompanyId == companyId), grants);

    /// <summary>Like <see cref="CanAccessCompany"/>, with the membership also open to the branch.</summary>
    public static bool CanAccessBranch(
        IEnumerable<UserRole> memberships,
        IEnumerable<PermissionGrant> grants,
        Guid companyId,
        Guid branchId) =>
        HasAllowingRole(
            memberships.Where(m => (m.CompanyId is null || m.CompanyId == companyId)
                && (m.BranchId is null || m.BranchId == branchId)),
            grants);

    private static bool HasAllowingRole(IEnumerable<UserRole> covering, IEnumerable<PermissionGrant> grants)
    {
        var roleIds = covering.Select(m => m.RoleId).ToHashSet();
        return roleIds.Count > 0 && grants.Any(g => !g.Deny && roleIds.Contains(g.RoleId));
    }

    // The value is captured in a closure so EF Core sends it as a query parameter.
    private static Expression<Func<T, bool>> EqualTo<T>(Expression<Func<T, Guid?>> selector, Guid value)
    {
        Guid? boxed = value;
        Expression<Func<Guid?>> captured = () => boxed;
        return Expression.Lambda<Func<T, bool>>(
            Expression.Equal(selector.Body, captured.Body), selector.Parameters);
    }

    private static Expression<Func<T, bool>> EqualToOrNull<T>(Expression<Func<T, Guid?>> selector, Guid value)
    {
        Guid? boxed = value;
        Expression<Func<Guid?>> captured = () => boxed;
        return Expression.Lambda<Func<T, bool>>(
            Expression.OrElse(
                Expression.Equal(selector.Body, captured.Body),
                Expression.Equal(selector.Body, Expression.Constant(null, typeof(Guid?)))),
            selector.Parameters);
    }
}
