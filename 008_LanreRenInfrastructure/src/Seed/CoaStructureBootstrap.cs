/*
 * Seeds header-kind Account rows for one company and branch from the header and sub-header
 * catalogs. A catalog code is skipped when an account's natural code already matches it, and
 * existing accounts are only read. Top-level headers are created and saved first. Each sub-header
 * is then linked through ParentId to the header account that carries its catalog header's code.
 * The method returns the number of accounts added.
 */
using LanreRen.Core.Masters;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

/// <summary>
/// يضيف رؤوس/أقسام الهيكل التنظيمي للشركات والفروع القائمة مسبقاً، بدون لمس الحسابات الموجودة.
/// </summary>
public static class CoaStructureBootstrap
{
    public static async Task<int> EnsureStructureAsync(
        LanreRenDbContext db, Guid tenantId, Guid companyId, Guid branchId,
        string companyCode, string branchCode, CancellationToken ct)
    {
        var added = 0;
        // Only accounts of Kind "Header" are loaded, so a non-header account with the same code
        // does not block seeding. New rows are appended here so that later lookups in this call
        // find them.
        var parents = await db.Accounts.Where(a => a.CompanyId == companyId && a.BranchId == branchId && a.Kind == "Header")
            .ToListAsync(ct);

        foreach (var header in ChartOfAccounts.HeaderCatalog)
        {
            // Presence is decided by comparing AccountNumbering.NaturalCode with the catalog code
            // using OrdinalIgnoreCase, not by any stored catalog id.
            if (parents.Any(a => string.Equals(AccountNumbering.NaturalCode(a), header.HeaderCode, StringComparison.OrdinalIgnoreCase)))
                continue;

            var row = new Account
            {
                Id = Guid.NewGuid(),
                TenantId = tenantId,
                CompanyId = companyId,
                BranchId = branchId,
                LocalCode = header.HeaderCode,
                Code = AccountNumbering.Qualify(companyCode, branchCode, header.HeaderCode),
                Name = header.NameAr,
                LocalName = header.NameAr,
                Type = header.AccountType,
                Kind = "Header",
                Status = "Active",
                NormalBalance = ChartOfAccounts.NormalBalanceFor(header.AccountType),
                RangeFrom = header.RangeFrom,
                RangeTo = header.RangeTo,
                SortOrder = int.Parse(header.HeaderCode),
                UseInReports = true
            };
            ChartOfAccounts.ApplyHierarchy(row, null);
            db.Accounts.Add(row);
            parents.Add(row);
            added++;
        }
        if (added > 0)
            await db.SaveChangesAsync(ct);

        foreach (var sub in ChartOfAccounts.SubHeaderCatalog)
        {
            // Sub-headers are checked against header accounts too, so a sub-header whose code
            // equals any existing header code is skipped.
            if (parents.Any(a => string.Equals(AccountNumbering.NaturalCode(a), sub.SubHeaderCode, StringComparison.OrdinalIgnoreCase)))
                continue;

            // First throws if a sub-header names a HeaderId that is missing from HeaderCatalog.
            var parentLocal = ChartOfAccounts.HeaderCatalog.First(h => h.HeaderId == sub.HeaderId).HeaderCode;
            // The first pass appended every missing header to parents, so this lookup finds the
            // header whether it already existed or was just created. A null result leaves ParentId
            // empty.
            var parent = parents.FirstOrDefault(a => string.Equals(AccountNumbering.NaturalCode(a), parentLocal, StringComparison.OrdinalIgnoreCase));

            var row = new Account
            {
                Id = Guid.NewGuid(),
                TenantId = tenantId,
                CompanyId = companyId,
                BranchId = branchId,
                ParentId = parent?.Id,
                LocalCode = sub.SubHeaderCode,
                Code = AccountNumbering.Qualify(companyCode, branchCode, sub.SubHeaderCode),
                Name = sub.NameAr,
                LocalName = sub.NameAr,
                Type = sub.AccountType,
                Kind = "Header",
                Status = "Active",
                NormalBalance = ChartOfAccounts.NormalBalanceFor(sub.AccountType),
                RangeFrom = sub.RangeFrom,
                RangeTo = sub.RangeTo,
                SortOrder = int.Parse(sub.SubHeaderCode),
                UseInReports = true
            };
            // Receives the same parent as ParentId, so the hierarchy fields agree with the parent
            // link.
            ChartOfAccounts.ApplyHierarchy(row, parent);
            db.Accounts.Add(row);
            parents.Add(row);
            added++;
        }
        if (added > 0)
            await db.SaveChangesAsync(ct);

        return added;
    }
}
