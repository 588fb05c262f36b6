using LanreRen.Core.Activity;
using LanreRen.Core.Packages;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

public static partial class DatabaseSeeder
{
    /// <summary>
    /// Fixed ids of the pilot demo companies in the activity gallery (ActivityFleetDemoGallery),
    /// continuing the DemoCompanyId / DemoSaCompanyId and DemoSaBranchId sequences.
    /// </summary>
    public static readonly Guid DemoAutoCompanyId = Guid.Parse("22222222-2222-2222-2222-222222222224");
    public static readonly Guid DemoAutoBranchId = Guid.Parse("55555555-5555-5555-5555-555555555558");
    public static readonly Guid DemoBakeryCompanyId = Guid.Parse("22222222-2222-2222-2222-222222222225");
    public static readonly Guid DemoBakeryBranchId = Guid.Parse("55555555-5555-5555-5555-555555555559");
    public static readonly Guid DemoLaboratoryCompanyId = Guid.Parse("22222222-2222-2222-2222-222222222226");
    public static readonly Guid DemoLaboratoryBranchId = Guid.Parse("55555555-5555-5555-5555-55555555555a");
    public static readonly Guid DemoRealEstateCompanyId = Guid.Parse("22222222-2222-2222-2222-222222222227");
    public static readonly Guid DemoRealEstateBranchId = Guid.Parse("55555555-5555-5555-5555-55555555555b");
    public static readonly Guid DemoPharmacyCompanyId = Guid.Parse("22222222-2222-2222-2222-222222222228");
    public static readonly Guid DemoPharmacyBranchId = Guid.Parse("55555555-5555-5555-5555-55555555555c");
    public static readonly Guid DemoAccountingFirmCompanyId = Guid.Parse("22222222-2222-2222-2222-222222222229");
    public static readonly Guid DemoAccountingFirmBranchId = Guid.Parse("55555555-5555-5555-5555-55555555555d");
    public static readonly Guid DemoHotelCompanyId = Guid.Parse("22222222-2222-2222-2222-22222222222a");
    public static readonly Guid DemoHotelBranchId = Guid.Parse("55555555-5555-5555-5555-55555555555e");
    public static readonly Guid DemoBankingFinanceCompanyId = Guid.Parse("22222222-2222-2222-2222-22222222222b");
    public static readonly Guid DemoBankingFinanceBranchId = Guid.Parse("55555555-5555-5555-5555-55555555555f");
    public static readonly Guid DemoReCompanyId = Guid.Parse("22222222-2222-2222-2222-22222222222c");
    public static readonly Guid DemoReBranchId = Guid.Parse("55555555-5555-5555-5555-555555555560");

    /// <summary>
    /// Gives a company the entitlements its activity needs: its country pack and the activity's
    /// industry pack, plus the capability pack a satellite activity builds on. As in
    /// EnsurePackageEntitlementsAsync, an existing row keeps its version and status.
    /// </summary>
    public static async Task EnsureVerticalEntitlementsForCompanyAsync(
        LanreRenDbContext db,
        Guid tenantId,
        Guid companyId,
        string activityCode,
        DateTimeOffset now,
        CancellationToken ct)
    {
        var node = ActivityTaxonomy.Resolve(activityCode);
        var countryCode = await db.Companies.AsNoTracking()
            .Where(c => c.Id == companyId)
            .Select(c => c.CountryCode)
            .FirstOrDefaultAsync(ct);

        var packageIds = new List<string>();
        if (!string.IsNullOrWhiteSpace(countryCode))
            packageIds.Add($"country.{countryCode.Trim().ToLowerInvariant()}");
        packageIds.Add(IndustryPackFactory.IdFor(node.Code));
        if (!string.Equals(node.CapabilityPack, node.Code, StringComparison.OrdinalIgnoreCase))
            packageIds.Add(IndustryPackFactory.IdFor(node.CapabilityPack));

        foreach (var packageId in packageIds.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            if (await db.PackageEntitlements.AnyAsync(e => e.CompanyId == companyId && e.PackageId == packageId, ct))
                continue;

            db.PackageEntitlements.Add(new PackageEntitlement
            {
                Id = Guid.NewGuid(),
                TenantId = tenantId,
                CompanyId = companyId,
                PackageId = packageId,
                Version = "1.0.0",
                Status = PackageEntitlementRules.Installed,
                InstalledAt = now,
                InstalledBy = tenantId == DemoTenantId ? DemoUserId : null,
                UpdatedAt = now
            });
        }

        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Gives every further branch of a company its own copy of the default branch's parties,
    /// products, tax codes and price lists, then points that branch's documents at its copies.
    /// Copies are matched by code on later starts, so the step is idempotent.
    /// </summary>
    private static async Task EnsureBooksIsolationAsync(LanreRenDbContext db, CancellationToken ct)
    {
        var branches = await db.Branches.AsNoTracking().ToListAsync(ct);
        foreach (var companyBranches in branches.GroupBy(b => b.CompanyId))
        {
            // The source book is the default branch's, or the first branch's when none is default,
            // as in CloneMissingBranchBooksAsync.
            var source = companyBranches.FirstOrDefault(b => b.IsDefault) ?? companyBranches.First();
            foreach (var branch in companyBranches.Where(b => b.Id != source.Id))
            {
                var partyMap = await ClonePartiesAsync(db, companyBranches.Key, source.Id, branch.Id, ct);
                var productMap = await CloneProductsAsync(db, companyBranches.Key, source.Id, branch.Id, ct);
                await CloneTaxAndListsAsync(db, companyBranches.Key, source.Id, branch.Id, productMap, ct);
                await RemapBranchDocumentsAsync(db, branch.Id, partyMap, productMap, ct);
            }
        }
    }
}
