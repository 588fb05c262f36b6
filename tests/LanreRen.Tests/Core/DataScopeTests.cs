/*
 * Tests DataScope in two parts: access checks built from memberships and role grants, and the
 * ApplyCompany, ApplyBooks and ApplyCommercial query filters run against a TenantContext.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Identity;
using LanreRen.Core.Security;

namespace LanreRen.Tests.Core;

public class DataScopeTests
{
    private static readonly Guid CompanyA = Guid.NewGuid(), CompanyB = Guid.NewGuid();
    private static readonly Guid BranchA1 = Guid.NewGuid(), BranchA2 = Guid.NewGuid(), BranchB1 = Guid.NewGuid();

    /// <summary>
    /// Minimal row with a nullable company and branch for the filter selectors to read.
    /// </summary>
    private sealed record Row(Guid? CompanyId, Guid? BranchId);

    [Fact]
    public void A_company_or_branch_is_reachable_only_through_a_covering_membership_whose_role_allows_something()
    {
        // The auditor membership names no company or branch, but its role has only a wildcard
        // deny. The test expects it to grant nothing, so CompanyB stays out of reach.
        Guid sales = Guid.NewGuid(), auditor = Guid.NewGuid();
        UserRole[] memberships =
        [
            new() { RoleId = sales, CompanyId = CompanyA, BranchId = BranchA1 },
            new() { RoleId = auditor },
        ];
        PermissionGrant[] grants =
        [
            new() { RoleId = sales, DocType = "invoice", Action = "read" },
            new() { RoleId = auditor, DocType = "*", Action = "*", Deny = true },
        ];

        // The sales membership, with a read grant, reaches CompanyA and its BranchA1 only.
        Assert.True(DataScope.CanAccessCompany(memberships, grants, CompanyA));
        Assert.False(DataScope.CanAccessCompany(memberships, grants, CompanyB));
        Assert.True(DataScope.CanAccessBranch(memberships, grants, CompanyA, BranchA1));
        Assert.False(DataScope.CanAccessBranch(memberships, grants, CompanyA, BranchA2));
    }

    /// <summary>
    /// With company and branch set, the company filter keeps all three CompanyA rows, books keeps
    /// BranchA1 plus the branchless row, and commercial keeps BranchA1 alone. Company only: 3
    /// everywhere. No company: nothing, even with a branch. Bypass: all 4.
    /// </summary>
    [Theory]
    [InlineData(true, true, false, 3, 2, 1)]
    [InlineData(true, false, false, 3, 3, 3)]
    [InlineData(false, true, false, 0, 0, 0)]
    [InlineData(false, false, true, 4, 4, 4)]
    public void Scopes_filter_rows_by_active_company_and_branch(
        bool hasCompany, bool hasBranch, bool bypass, int companyRows, int booksRows, int commercialRows)
    {
        // Two CompanyA branches, one CompanyA row with no branch, and one CompanyB row.
        var rows = new[] { new Row(CompanyA, BranchA1), new Row(CompanyA, null), new Row(CompanyA, BranchA2), new Row(CompanyB, BranchB1) }
            .AsQueryable();
        var tenant = new TenantContext
        {
            CompanyId = hasCompany ? CompanyA : null,
            BranchId = hasBranch ? BranchA1 : null,
            BypassQueryFilters = bypass,
        };

        Assert.Equal(companyRows, rows.ApplyCompany(tenant, r => r.CompanyId).Count());
        Assert.Equal(booksRows, rows.ApplyBooks(tenant, r => r.CompanyId, r => r.BranchId).Count());
        Assert.Equal(commercialRows, rows.ApplyCommercial(tenant, r => r.CompanyId, r => r.BranchId).Count());
    }
}
