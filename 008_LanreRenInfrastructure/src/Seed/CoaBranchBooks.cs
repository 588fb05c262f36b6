/*
 * Copies one branch's chart of accounts into other branches of the same company. It can fill every
 * branch that has no accounts yet, or a chosen branch, optionally replacing what that branch
 * holds. Both entry points take the default branch, or else the first one loaded, as the source
 * and hand off to CloneFromBranchAsync. That method copies the rows, rebuilds parent links through
 * an old-to-new id map and returns the count created.
 */
using LanreRen.Core.Masters;
using LanreRen.Core.Tenancy;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

/// <summary>Creates independent chart books per branch by cloning the default branch tree.</summary>
public static class CoaBranchBooks
{
    public static async Task<int> CloneMissingFromDefaultAsync(
        LanreRenDbContext db,
        CancellationToken ct)
    {
        // Branches are loaded once for all companies and filtered per company in memory.
        var total = 0;
        var companies = await db.Companies.AsNoTracking().ToListAsync(ct);

        var branches = await db.Branches.AsNoTracking().ToListAsync(ct);
        foreach (var company in companies)
        {
            var companyBranches = branches.Where(b => b.CompanyId == company.Id).ToList();
            var source = companyBranches.FirstOrDefault(b => b.IsDefault) ?? companyBranches.FirstOrDefault();
            if (source is null) continue;
            // With replaceExisting false, any branch that already has even one account is skipped;
            // the result sums the rows created across all companies.
            foreach (var target in companyBranches.Where(b => b.Id != source.Id))
                total += await CloneFromBranchAsync(
                    db, company.Id, source.Id, target.Id,
                    company.Code, target.Code, replaceExisting: false, ct);
        }

        return total;
    }

    public static async Task<int> CloneFromDefaultAsync(
        LanreRenDbContext db,
        Guid companyId,
        Guid targetBranchId,
        bool replaceExisting,
        CancellationToken ct)
    {
        var company = await db.Companies.AsNoTracking().FirstOrDefaultAsync(c => c.Id == companyId, ct);
        if (company is null) return 0;

        var branches = await db.Branches.AsNoTracking().Where(b => b.CompanyId == companyId).ToListAsync(ct);
        var source = branches.FirstOrDefault(b => b.IsDefault) ?? branches.FirstOrDefault();
        var target = branches.FirstOrDefault(b => b.Id == targetBranchId);
        // Zero is returned for an unknown company, a company with no branches, a target outside
        // the company, or a target that is the source branch.
        if (source is null || target is null || source.Id == target.Id) return 0;

        return await CloneFromBranchAsync(
            db, companyId, source.Id, target.Id,
            company.Code, target.Code, replaceExisting, ct);
    }

    private static async Task<int> CloneFromBranchAsync(
        LanreRenDbContext db,
        Guid companyId,
        Guid sourceBranchId,
        Guid targetBranchId,
        string companyCode,
        string targetBranchCode,
        bool replaceExisting,
        CancellationToken ct)
    {
        if (await db.Accounts.AnyAsync(a => a.BranchId == targetBranchId, ct))
        {
            // The target's accounts are deleted only when the source has accounts to replace them,
            // so a replace never leaves the target empty. The deletion is saved before copying
            // starts.
            if (!replaceExisting) return 0;
            if (!await db.Accounts.AnyAsync(a => a.CompanyId == companyId && a.BranchId == sourceBranchId, ct)) return 0;
            var existing = await db.Accounts.Where(a => a.BranchId == targetBranchId).ToListAsync(ct);
            db.Accounts.RemoveRange(existing);
            await db.SaveChangesAsync(ct);
        }

        // Rows are taken in Level, SortOrder, LocalCode order, which is also the order in which
        // ApplyHierarchy is called below.
        var templates = await db.Accounts
            .Where(a => a.CompanyId == companyId && a.BranchId == sourceBranchId)
            .OrderBy(a => a.Level)
            .ThenBy(a => a.SortOrder)
            .ThenBy(a => a.LocalCode)
            .ToListAsync(ct);

        if (templates.Count == 0) return 0;

        var map = new Dictionary<Guid, Guid>();
        var clones = new List<Account>();

        // The first pass creates every clone and records old id to new id, so the second pass can
        // find a parent's clone wherever it falls in the list.
        foreach (var row in templates)
        {
            // Code is rebuilt from the company code, the target branch code and the row's natural
            // local code; the other listed fields are copied from the source row.
            var localCode = AccountNumbering.NaturalCode(row);
            var clone = new Account
            {
                Id = Guid.NewGuid(),
                TenantId = row.TenantId,
                CompanyId = companyId,
                BranchId = targetBranchId,
                LocalCode = localCode,
                Code = AccountNumbering.Qualify(companyCode, targetBranchCode, localCode),
                Name = row.Name,
                LocalName = row.LocalName,
                Type = row.Type,
                Kind = row.Kind,
                Status = row.Status,
                NormalBalance = row.NormalBalance,
                CurrencyCode = row.CurrencyCode,
                IsFrozen = row.IsFrozen,
                SortOrder = row.SortOrder,
                RangeFrom = row.RangeFrom,
                RangeTo = row.RangeTo,
                Notes = row.Notes,
                UseInReports = row.UseInReports,
                UseInBudgets = row.UseInBudgets
            };
            map[row.Id] = clone.Id;
            clones.Add(clone);
            db.Accounts.Add(clone);
        }

        foreach (var row in templates)
        {
            var clone = clones.First(c => c.Id == map[row.Id]);
            Account? parent = null;
            // A parent id outside the source branch's rows is not in the map, so that clone gets
            // no parent and ApplyHierarchy is called with null.
            if (row.ParentId is { } oldParent && map.TryGetValue(oldParent, out var newParentId))
            {
                parent = clones.First(c => c.Id == newParentId);
                clone.ParentId = newParentId;
            }
            ChartOfAccounts.ApplyHierarchy(clone, parent);
        }

        await db.SaveChangesAsync(ct);
        // The count is the number of accounts written to the target branch.
        return clones.Count;
    }
}
