/*
 * Provisions demo companies in the demo tenant, one per activity from ActivityTaxonomy, each with
 * a default HQ branch, entitlements, inventory masters and sample data. ResolveCompany maps a
 * resolved activity code either to a fixed pilot company from the table or to Ids derived by
 * hashing the code. Because of this, every run targets the same rows, and reruns update them
 * instead of duplicating them. EnsurePickerGalleryAsync drives EnsureActivityDemoAsync over a list
 * of activities with progress callbacks, and ListGalleryAsync reports which companies exist
 * without writing. EnsureCompanyShellAsync saves the company and branch before the other seeders
 * run.
 */
using System.Security.Cryptography;
using System.Text;
using LanreRen.Core.Activity;
using LanreRen.Core.Tenancy;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

/// <summary>
/// Deterministic per-industry demo companies inside ERP Demo — one full gallery row per pilot industry.
/// Demo companies use <c>DEMO-ACT-*</c> codes and never mask as operational tenants.
/// </summary>
public static class ActivityFleetDemoGallery
{
    public const string CompanyCodePrefix = "DEMO-ACT-";

    /// <summary>
    /// Activities that use a fixed company and branch. Their codes do not start with
    /// CompanyCodePrefix, so IsGalleryCompanyCode returns false for them. ResolveCompany matches
    /// the industry code case-insensitively.
    /// </summary>
    private static readonly (string IndustryCode, Guid CompanyId, Guid BranchId, string CompanyCode)[] PilotCompanies =
    [
        ("services", DatabaseSeeder.DemoCompanyId, DatabaseSeeder.DemoHqBranchId, "DEMO-CO"),
        ("trading", DatabaseSeeder.DemoSaCompanyId, DatabaseSeeder.DemoSaBranchId, "DEMO-SA"),
        ("auto_dealer", DatabaseSeeder.DemoAutoCompanyId, DatabaseSeeder.DemoAutoBranchId, "DEMO-AUTO"),
        ("bakery", DatabaseSeeder.DemoBakeryCompanyId, DatabaseSeeder.DemoBakeryBranchId, "DEMO-BAKERY"),
        ("laboratory", DatabaseSeeder.DemoLaboratoryCompanyId, DatabaseSeeder.DemoLaboratoryBranchId, "DEMO-LAB"),
        ("real_estate", DatabaseSeeder.DemoRealEstateCompanyId, DatabaseSeeder.DemoRealEstateBranchId, "DEMO-RE-MKT"),
        ("pharmacy", DatabaseSeeder.DemoPharmacyCompanyId, DatabaseSeeder.DemoPharmacyBranchId, "DEMO-PH"),
        ("accounting_firm", DatabaseSeeder.DemoAccountingFirmCompanyId, DatabaseSeeder.DemoAccountingFirmBranchId, "DEMO-AF"),
        ("hotel", DatabaseSeeder.DemoHotelCompanyId, DatabaseSeeder.DemoHotelBranchId, "DEMO-HOTEL"),
        ("banking_finance", DatabaseSeeder.DemoBankingFinanceCompanyId, DatabaseSeeder.DemoBankingFinanceBranchId, "DEMO-BANK"),
        ("real_estate_broker", DatabaseSeeder.DemoReCompanyId, DatabaseSeeder.DemoReBranchId, "DEMO-RE"),
    ];

    public static bool IsGalleryCompanyCode(string? companyCode) =>
        !string.IsNullOrWhiteSpace(companyCode)
        && companyCode.StartsWith(CompanyCodePrefix, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Normalizes the input through ActivityTaxonomy.Resolve, then checks the pilot table; any
    /// other code gets Ids and a company code derived from it. For example, a resolved code of
    /// pharmacy returns the pilot Ids and DEMO-PH. A non-pilot code c returns the hashes of
    /// fleet-demo-company:c and fleet-demo-branch:c together with DEMO-ACT-c.
    /// </summary>
    public static (Guid CompanyId, Guid BranchId, string CompanyCode) ResolveCompany(string activityCode)
    {
        var code = ActivityTaxonomy.Resolve(activityCode).Code;
        foreach (var pilot in PilotCompanies)
        {
            if (string.Equals(pilot.IndustryCode, code, StringComparison.OrdinalIgnoreCase))
            {
                return (pilot.CompanyId, pilot.BranchId, pilot.CompanyCode);
            }
        }

        return (
            DeterministicGuid($"fleet-demo-company:{code}"),
            DeterministicGuid($"fleet-demo-branch:{code}"),
            CompanyCodeFor(code));
    }

    public static string CompanyCodeFor(string activityCode) =>
        CompanyCodePrefix + ActivityTaxonomy.Resolve(activityCode).Code;

    /// <summary>
    /// Seeds the target activities one after another on the same context. An exception in one
    /// activity stops the remaining ones, and no summary is returned.
    /// </summary>
    public static async Task<object> EnsurePickerGalleryAsync(
        LanreRenDbContext db,
        bool force,
        bool yearDemo,
        CancellationToken ct,
        IReadOnlyList<string>? activityCodes = null,
        Action<int, string>? reportProgress = null)
    {
        var nodes = ResolveTargetNodes(activityCodes);
        var results = new List<object>();
        for (var idx = 0; idx < nodes.Count; idx++)
        {
            var node = nodes[idx];
            // Progress runs from 2 to 98 using integer division and reaches 100 only after the
            // loop. With 4 activities the steps are 2, 26, 50 and 74. Math.Max only guards the
            // division, since the loop body never runs for zero nodes.
            reportProgress?.Invoke(
                Math.Clamp(2 + (idx * 96) / Math.Max(nodes.Count, 1), 2, 98),
                $"ديمو {node.Code} ({idx + 1}/{nodes.Count})...");
            var result = await EnsureActivityDemoAsync(db, node.Code, force, yearDemo, ct);
            results.Add(result);
        }

        reportProgress?.Invoke(100, "اكتمل معرض ديمو الأنشطة.");
        return new
        {
            tenantId = DatabaseSeeder.DemoTenantId,
            activitiesSeeded = nodes.Count,
            force,
            yearDemo,
            results
        };
    }

    /// <summary>
    /// Read-only. Resolves the Ids for every picker activity and marks a row provisioned when a
    /// company with that Id exists, issuing one query per activity. industryCode falls back to the
    /// activity code when the company is absent.
    /// </summary>
    public static async Task<object> ListGalleryAsync(LanreRenDbContext db, CancellationToken ct)
    {
        var rows = new List<object>();
        foreach (var node in ActivityTaxonomy.ForActivityPicker())
        {
            var (companyId, branchId, companyCode) = ResolveCompany(node.Code);
            var company = await db.Companies.AsNoTracking()
                .FirstOrDefaultAsync(c => c.Id == companyId, ct);
            rows.Add(new
            {
                activityCode = node.Code,
                nameAr = node.NameAr,
                nameEn = node.NameEn,
                companyId,
                branchId,
                companyCode,
                provisioned = company is not null,
                industryCode = company?.IndustryCode ?? node.Code
            });
        }

        return new { tenantId = DatabaseSeeder.DemoTenantId, activities = rows.Count, gallery = rows };
    }

    /// <summary>
    /// Throws before anything is written if the demo tenant row is absent. The company shell is
    /// created and saved first, then entitlements, inventory masters and sample data are ensured
    /// for that company and branch, in that order.
    /// </summary>
    public static async Task<object> EnsureActivityDemoAsync(
        LanreRenDbContext db,
        string activityCode,
        bool force,
        bool yearDemo,
        CancellationToken ct)
    {
        if (!await db.Tenants.AnyAsync(t => t.Id == DatabaseSeeder.DemoTenantId, ct))
        {
            throw new InvalidOperationException("Demo tenant is not seeded.");
        }

        var node = ActivityTaxonomy.Resolve(activityCode);
        var (companyId, branchId, companyCode) = ResolveCompany(node.Code);
        // One timestamp is shared by every write of this call.
        var now = DateTimeOffset.UtcNow;

        var shellCreated = await EnsureCompanyShellAsync(db, node, companyId, branchId, companyCode, now, ct);
        await DatabaseSeeder.EnsureVerticalEntitlementsForCompanyAsync(db, DatabaseSeeder.DemoTenantId, companyId, node.Code, now, ct);
        await InventoryMastersSeeder.EnsureForScopeAsync(db, DatabaseSeeder.DemoTenantId, companyId, branchId, ct);

        var sample = await DatabaseSeeder.EnsureSampleDataForCompanyAsync(
            db,
            companyId,
            force,
            ct,
            yearDemo,
            null,
            companyId == DatabaseSeeder.DemoCompanyId);

        return new
        {
            activityCode = node.Code,
            companyId,
            branchId,
            companyCode,
            companyShellCreated = shellCreated,
            sample
        };
    }

    /// <summary>
    /// Null or empty input means every picker activity. Otherwise each code is resolved, and codes
    /// that resolve to the same code are kept once, compared case-insensitively with the first
    /// kept. The result is sorted, so input order does not change the seeding order.
    /// </summary>
    private static IReadOnlyList<ActivityNode> ResolveTargetNodes(IReadOnlyList<string>? activityCodes)
    {
        if (activityCodes is null || activityCodes.Count == 0)
        {
            return ActivityTaxonomy.ForActivityPicker();
        }

        return activityCodes
            .Select(c => ActivityTaxonomy.Resolve(c))
            .DistinctBy(n => n.Code, StringComparer.OrdinalIgnoreCase)
            .OrderBy(n => n.Code, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    /// <summary>
    /// Returns true when the company or the branch had to be created. An existing company only has
    /// its industry code realigned, and IndustryCodeUpdatedAt is stamped only when the code
    /// differed. An existing branch always has its industry code overwritten.
    /// </summary>
    private static async Task<bool> EnsureCompanyShellAsync(
        LanreRenDbContext db,
        ActivityNode node,
        Guid companyId,
        Guid branchId,
        string companyCode,
        DateTimeOffset now,
        CancellationToken ct)
    {
        var created = false;
        var company = await db.Companies.FirstOrDefaultAsync(c => c.Id == companyId, ct);
        if (company is null)
        {
            // Falls back to the activity code when there is no Arabic name, so the name after the
            // prefix is never blank.
            var displayName = string.IsNullOrWhiteSpace(node.NameAr) ? node.Code : node.NameAr;
            company = new Company
            {
                Id = companyId,
                TenantId = DatabaseSeeder.DemoTenantId,
                Code = companyCode,
                Name = $"ديمو — {displayName}",
                LocalName = $"ديمو — {displayName}",
                ShortName = node.Code,
                Status = "Active",
                CountryCode = "EG",
                IndustryCode = node.Code,
                CurrencyCode = "EGP",
                Locale = "ar-EG",
                FiscalYearStartMonth = 1,
                CreatedAt = now
            };
            // Normalization runs before Add, so the company is tracked and stored in its
            // normalized form.
            OrganizationRules.NormalizeCompany(company);
            db.Companies.Add(company);
            created = true;
        }
        else if (!string.Equals(company.IndustryCode, node.Code, StringComparison.OrdinalIgnoreCase))
        {
            company.IndustryCode = node.Code;
            company.IndustryCodeUpdatedAt = now;
        }

        var branch = await db.Branches.FirstOrDefaultAsync(b => b.Id == branchId, ct);
        if (branch is null)
        {
            // A newly created branch is always the company's default HQ branch.
            db.Branches.Add(new Branch
            {
                Id = branchId,
                TenantId = DatabaseSeeder.DemoTenantId,
                CompanyId = companyId,
                Code = "HQ",
                Name = "المقر",
                LocalName = "المقر",
                IndustryCode = node.Code,
                Status = "Active",
                IsDefault = true,
                CreatedAt = now
            });
            created = true;
        }
        else
        {
            branch.IndustryCode = node.Code;
        }

        // HasChanges covers everything pending in the context, so changes staged earlier on the
        // same context are saved here too. When nothing changed, the database round trip is
        // skipped.
        if (created || db.ChangeTracker.HasChanges())
        {
            await db.SaveChangesAsync(ct);
        }

        return created;
    }

    /// <summary>
    /// Maps a seed string to the same Guid on every run and machine by hashing a fixed prefix plus
    /// the seed with MD5 and using all 16 hash bytes. The high nibble of byte 6 is forced to 3 and
    /// the top two bits of byte 8 to binary 10.
    /// </summary>
    public static Guid DeterministicGuid(string seed)
    {
        var hash = MD5.HashData(Encoding.UTF8.GetBytes("TELRINIA-FleetDemo:" + seed));
        hash[6] = (byte)((hash[6] & 0x0F) | 0x30);
        hash[8] = (byte)((hash[8] & 0x3F) | 0x80);
        return new Guid(hash);
    }
}
