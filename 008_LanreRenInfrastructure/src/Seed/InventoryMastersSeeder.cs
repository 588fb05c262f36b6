/*
 * Seeds default inventory master data for each company scope: measure units, item categories and a
 * billing demo catalog of categories, products and customer parties. EnsureForAllCompaniesAsync
 * picks one branch per company and passes each company's tenant, company and branch to
 * EnsureForScopeAsync, which runs the three seeding steps in a fixed order. Unit and category
 * seeding each skip entirely once the scope has any rows of that kind. The demo catalog instead
 * checks every code on its own, so re-running adds only the entries that are missing.
 */
using LanreRen.Core.Crm;
using LanreRen.Core.Inventory;
using LanreRen.Core.Tenancy;
using LanreRen.Infrastructure.Persistence;

using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

/// <summary>
/// أدوات القياس والتصنيفات الافتراضية للمؤسسات الجديدة (قابلة للتوسيع من الواجهة لاحقاً).
/// </summary>
public static class InventoryMastersSeeder
{
    /// <summary>
    /// Each tuple becomes one MeasureUnit; Sort is stored as SortOrder, so units list in the order
    /// written here.
    /// </summary>
    private static readonly (string Code, string Name, string Symbol, int Sort)[] DefaultUnits =
    {
        ("EA", "قطعة", "قطعة", 1),
        ("KG", "كيلوجرام", "كجم", 2),
        ("G", "جرام", "جم", 3),
        ("L", "لتر", "ل", 4),
        ("M", "متر", "م", 5),
        ("HR", "ساعة", "س", 6),
        ("BOX", "صندوق", "صندوق", 7),
        ("BAG", "كيس", "كيس", 8),
    };

    public static async Task EnsureForAllCompaniesAsync(LanreRenDbContext db, CancellationToken cancellationToken = default)
    {
        var companies = await db.Companies.AsNoTracking().ToListAsync(cancellationToken);
        foreach (var company in companies)
        {
            // Sorting descending on the IsDefault flag puts the default branch first, so it is
            // chosen when present; a company with no branches yields null and is seeded at company
            // level with a null BranchId.
            var branchId = await db.Branches.AsNoTracking()
                .Where(b => b.CompanyId == company.Id)
                .OrderByDescending(b => b.IsDefault)
                .Select(b => (Guid?)b.Id)
                .FirstOrDefaultAsync(cancellationToken);

            await EnsureForScopeAsync(db, company.TenantId, company.Id, branchId, cancellationToken);
        }
    }

    public static async Task EnsureForScopeAsync(
        LanreRenDbContext db,
        Guid tenantId,
        Guid companyId,
        Guid? branchId,
        CancellationToken cancellationToken = default)
    {
        // Categories must be seeded before the demo catalog: the category step returns early once
        // any category exists in the scope, so running the demo catalog first would stop legacy
        // ItemGroup values from ever being imported.
        await EnsureMeasureUnitsAsync(db, tenantId, companyId, branchId, cancellationToken);
        await EnsureItemCategoriesAsync(db, tenantId, companyId, branchId, cancellationToken);
        await EnsureBillingDemoCatalogAsync(db, tenantId, companyId, branchId, cancellationToken);
    }

    private static async Task EnsureMeasureUnitsAsync(LanreRenDbContext db, Guid tenantId, Guid companyId, Guid? branchId, CancellationToken cancellationToken)
    {
        // The scope is matched on CompanyId and BranchId only, and EF Core's null handling makes a
        // null branchId match rows whose BranchId is null; any existing unit, even a user-created
        // one, suppresses all the defaults.
        var any = await db.MeasureUnits.AnyAsync(u => u.CompanyId == companyId && u.BranchId == branchId, cancellationToken);
        if (any)
        {
            return;
        }

        foreach (var (code, name, symbol, sort) in DefaultUnits)
        {
            db.MeasureUnits.Add(new MeasureUnit
            {
                Id = Guid.NewGuid(),
                TenantId = tenantId,
                CompanyId = companyId,
                BranchId = branchId,
                Code = code,
                Name = name,
                Symbol = symbol,
                Status = "Active",
                SortOrder = sort,
            });
        }

        await db.SaveChangesAsync(cancellationToken);
    }

    private static async Task EnsureItemCategoriesAsync(LanreRenDbContext db, Guid tenantId, Guid companyId, Guid? branchId, CancellationToken cancellationToken)
    {
        var any = await db.ItemCategories.AnyAsync(c => c.CompanyId == companyId && c.BranchId == branchId, cancellationToken);
        if (any)
        {
            return;
        }

        // تصنيفات قديمة من Product.ItemGroup (قيم نصية) — نحوّلها إلى سجلات حقيقية مرة واحدة عند الإنشاء الأول فقط.
        var groupNames = await db.Products.AsNoTracking()
            .Where(p => p.CompanyId == companyId && p.BranchId == branchId && p.ItemGroup != null && p.ItemGroup != "")
            .Select(p => p.ItemGroup!)
            .Distinct()
            .ToListAsync(cancellationToken);

        // With no legacy ItemGroup values to import, three fixed category names are used instead,
        // so the loop below always has at least one name.
        if (groupNames.Count == 0)
        {
            groupNames = new List<string> { "منتجات تامة", "مواد خام", "خدمات" };
        }

        var index = 1;
        Guid? rootFallback = null;
        // Names are ordered case-insensitively and numbered 1, 2, 3 and so on through index,
        // giving SortOrder values that follow that alphabetical order.
        foreach (var g in groupNames.OrderBy(n => n, StringComparer.OrdinalIgnoreCase))
        {
            // Code is capped at 32 characters while Name keeps the full text; for example, a
            // 40-character group name stores its first 32 characters as Code.
            var code = g.Length <= 32 ? g : g[..32];
            var id = Guid.NewGuid();
            // Set only on the first pass, so the general subcategory below is attached to the
            // first category in sorted order.
            rootFallback ??= id;
            db.ItemCategories.Add(new ItemCategory
            {
                Id = id,
                TenantId = tenantId,
                CompanyId = companyId,
                BranchId = branchId,
                Code = code,
                Name = g,
                LocalName = g,
                Status = "Active",
                SortOrder = index++,
            });
        }

        // The SUB-GEN child gets SortOrder 1 because it is ordered among its parent's children,
        // not among the root categories.
        if (rootFallback is { } root)
        {
            db.ItemCategories.Add(new ItemCategory
            {
                Id = Guid.NewGuid(),
                TenantId = tenantId,
                CompanyId = companyId,
                BranchId = branchId,
                ParentId = root,
                Code = "SUB-GEN",
                Name = "فرعي عام",
                LocalName = "فرعي عام",
                Status = "Active",
                SortOrder = 1,
            });
        }

        await db.SaveChangesAsync(cancellationToken);
    }

    private static async Task EnsureBillingDemoCatalogAsync(
        LanreRenDbContext db,
        Guid tenantId,
        Guid companyId,
        Guid? branchId,
        CancellationToken cancellationToken)
    {
        var now = DateTimeOffset.UtcNow;

        var categoryDefinitions = new[]
        {
            ("BILL-RETAIL", "Retail items", 100),
            ("BILL-SERVICES", "Services", 101),
            ("BILL-CONSUMABLES", "Consumables", 102)
        };

        // Loaded tracked and then extended in the loop, so the First lookups below find categories
        // that already existed as well as the ones queued in this call.
        var categories = await db.ItemCategories
            .Where(c => c.CompanyId == companyId && c.BranchId == branchId)
            .ToListAsync(cancellationToken);

        foreach (var definition in categoryDefinitions)
        {
            // Codes are compared case-insensitively, so an existing category coded "bill-retail"
            // counts as present and no second one is added.
            if (categories.Any(c => string.Equals(c.Code, definition.Item1, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }

            var category = new ItemCategory
            {
                Id = Guid.NewGuid(),
                TenantId = tenantId,
                CompanyId = companyId,
                BranchId = branchId,
                Code = definition.Item1,
                Name = definition.Item2,
                LocalName = definition.Item2,
                Status = "Active",
                SortOrder = definition.Item3
            };

            db.ItemCategories.Add(category);
            categories.Add(category);
        }

        // These lookups cannot miss, because the loop above added any of the three codes that were
        // absent.
        var retailCategory = categories.First(c => string.Equals(c.Code, "BILL-RETAIL", StringComparison.OrdinalIgnoreCase));
        var serviceCategory = categories.First(c => string.Equals(c.Code, "BILL-SERVICES", StringComparison.OrdinalIgnoreCase));
        var consumableCategory = categories.First(c => string.Equals(c.Code, "BILL-CONSUMABLES", StringComparison.OrdinalIgnoreCase));
        var productDefinitions = new[]
        {
            ("BILL-ITEM-001", "Demo retail item", "Stock", retailCategory, 250m, 150m),
            ("BILL-ITEM-002", "Demo consumable", "Stock", consumableCategory, 85m, 40m),
            ("BILL-ITEM-003", "Demo premium item", "Stock", retailCategory, 600m, 350m),
            ("BILL-SERVICE-001", "Demo consulting service", "Service", serviceCategory, 500m, 0m),
            ("BILL-SERVICE-002", "Demo maintenance service", "Service", serviceCategory, 350m, 0m)
        };

        // Only codes are fetched; a product is skipped if its code already exists in this scope,
        // whatever its other fields hold.
        var existingProductCodes = await db.Products
            .Where(p => p.CompanyId == companyId && p.BranchId == branchId)
            .Select(p => p.Code)
            .ToListAsync(cancellationToken);

        foreach (var definition in productDefinitions)
        {
            if (existingProductCodes.Any(code => string.Equals(code, definition.Item1, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }

            // Category Ids are generated on the client, so the new product can reference a
            // category queued in this same call, and both are written by the single
            // SaveChangesAsync at the end; the "Service" type switches Segment and both account
            // codes.
            db.Products.Add(new Product
            {
                Id = Guid.NewGuid(),
                TenantId = tenantId,
                CompanyId = companyId,
                BranchId = branchId,
                Code = definition.Item1,
                Name = definition.Item2,
                LocalName = definition.Item2,
                Type = definition.Item3,
                Status = "Active",
                ItemGroup = definition.Item4.Name,
                ItemCategoryId = definition.Item4.Id,
                Segment = definition.Item3 == "Service" ? "Professional" : "Finished",
                UnitOfMeasure = "EA",
                SalePrice = definition.Item5,
                Cost = definition.Item6,
                IncomeAccountCode = definition.Item3 == "Service" ? "4100" : "4000",
                ExpenseAccountCode = definition.Item3 == "Service" ? "5100" : "5000",
                Description = "Billing demo catalog item",
                CreatedAt = now
            });
        }

        var customerCodes = new[] { "BILL-CUST-001", "BILL-CUST-002", "BILL-CUST-003" };
        // Only customer parties are checked, so a non-customer party with one of these codes does
        // not stop the customer from being added.
        var existingPartyCodes = await db.Parties
            .Where(p => p.CompanyId == companyId && p.BranchId == branchId && p.IsCustomer)
            .Select(p => p.Code)
            .ToListAsync(cancellationToken);

        for (var i = 0; i < customerCodes.Length; i++)
        {
            if (existingPartyCodes.Any(code => string.Equals(code, customerCodes[i], StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }

            // The display name is numbered from 1, for example i = 0 gives "Billing demo customer
            // 1".
            db.Parties.Add(new Party
            {
                Id = Guid.NewGuid(),
                TenantId = tenantId,
                CompanyId = companyId,
                BranchId = branchId,
                Code = customerCodes[i],
                Name = $"Billing demo customer {i + 1}",
                LocalName = $"Billing demo customer {i + 1}",
                Kind = "Organization",
                Status = "Active",
                IsCustomer = true,
                Currency = "SAR",
                PaymentTerms = "Net30",
                CustomerGroup = "Standard",
                Segment = "Credit",
                ReceivableAccountCode = "1200",
                CreatedAt = now,
                UpdatedAt = now
            });
        }

        // One save commits the categories, products and customers queued above together.
        await db.SaveChangesAsync(cancellationToken);
    }
}
