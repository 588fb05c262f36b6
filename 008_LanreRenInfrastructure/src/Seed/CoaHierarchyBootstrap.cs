/*
 * Seeds the account classes and account groups of one company and branch from the header and
 * sub-header catalogs of ChartOfAccounts. It adds only the entries whose catalog id is not yet
 * recorded and never edits or removes existing rows. Classes are created and saved first, because
 * each new group takes the Id of the class built from its parent header. The method returns the
 * number of rows added across both passes.
 */
using LanreRen.Core.Masters;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

public static class CoaHierarchyBootstrap
{
    /// <summary>يضيف رؤوساً/أقساماً للعملية المحاسبية إن كانت ناقصة (لا يحذف ولا يعدل موجوداً).</summary>
    public static async Task<int> EnsureAsync(
        LanreRenDbContext db, Guid tenantId, Guid companyId, Guid? branchId, CancellationToken ct)
    {
        // Running count across both passes and also the return value, so a call that finds
        // everything already present returns 0.
        var added = 0;
        // Both lists are loaded once. Each row added below is appended to them, so later checks in
        // the same call see it and a catalog id repeated in the catalog is inserted only once.
        var classes = await db.AccountClasses.Where(c => c.CompanyId == companyId && c.BranchId == branchId)
            .ToListAsync(ct);
        var groups = await db.AccountGroups.Where(g => g.CompanyId == companyId && g.BranchId == branchId)
            .ToListAsync(ct);

        foreach (var header in ChartOfAccounts.HeaderCatalog)
        {
            // A class is matched to its header by SourceChartHeaderId, not by code, so a class
            // whose code was changed still counts as present.
            if (classes.Any(c => c.SourceChartHeaderId == header.HeaderId))
                continue;
            // SortOrder is the header code when it parses as an integer, so "12" gives 12 and a
            // non-numeric code gives 0. NameEn is filled with the Arabic name.
            var row = new AccountClass
            {
                Id = Guid.NewGuid(), TenantId = tenantId, CompanyId = companyId, BranchId = branchId,
                Code = header.HeaderCode, NameAr = header.NameAr, NameEn = header.NameAr,
                AccountType = header.AccountType, NormalBalance = ChartOfAccounts.NormalBalanceFor(header.AccountType),
                SortOrder = int.TryParse(header.HeaderCode, out var hs) ? hs : 0, Status = "Active",
                SourceChartHeaderId = header.HeaderId, Level = 0
            };
            db.AccountClasses.Add(row);
            classes.Add(row);
            added++;
        }
        if (added > 0)
            await db.SaveChangesAsync(ct);

        foreach (var sub in ChartOfAccounts.SubHeaderCatalog)
        {
            if (groups.Any(g => g.SourceChartSubHeaderId == sub.SubHeaderId))
                continue;
            // A sub-header whose header has no class for this company and branch is skipped rather
            // than raising an error.
            var rootClass = classes.FirstOrDefault(c => c.SourceChartHeaderId == sub.HeaderId);
            if (rootClass is null)
                continue;
            var sort = int.TryParse(sub.SubHeaderCode, out var v) ? v : 0;
            var row = new AccountGroup
            {
                Id = Guid.NewGuid(), TenantId = tenantId, CompanyId = companyId, BranchId = branchId,
                AccountClassId = rootClass.Id, Code = sub.SubHeaderCode, NameAr = sub.NameAr,
                NameEn = sub.NameAr, SortOrder = sort, Status = "Active",
                SourceChartSubHeaderId = sub.SubHeaderId, Level = 0
            };
            // Called with a null parent group, because every seeded group hangs directly from a
            // class through AccountClassId.
            CoaHierarchyRules.ApplyGroupHierarchy(row, null);
            db.AccountGroups.Add(row);
            groups.Add(row);
            added++;
        }
        if (added > 0)
            await db.SaveChangesAsync(ct);

        return added;
    }
}
