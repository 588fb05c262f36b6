/*
 * Seeds a fixed-size demo data set for one company: four branches, three warehouses, 30 customers,
 * 20 suppliers, 100 products and three projects. EnsureAsync calls the Ensure methods in turn,
 * passing the branches into the warehouse step and the warehouses into the item step, and saves
 * once at the end. Each record is matched by company and code and is created only when missing, so
 * a repeated call adds nothing new. With force set, the prefixed customers, suppliers and products
 * are deleted and saved first so that they are rebuilt; branches, warehouses and projects are left
 * in place.
 */
using LanreRen.Core.Crm;
using LanreRen.Core.Inventory;
using LanreRen.Core.Masters;
using LanreRen.Core.Tenancy;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

public static class ActivityVolumeDemoPack
{
    /// <summary>
    /// Codes are a prefix plus the 1-based index padded to three digits, so customer 7 is
    /// VD-CUST-007; ClearAsync finds demo rows only by these prefixes.
    /// </summary>
    public const string CustomerPrefix = "VD-CUST-";
    public const string SupplierPrefix = "VD-SUP-";
    public const string ItemPrefix = "VD-ITEM-";
    /// <summary>
    /// These counts are the loop bounds in the Ensure methods; with three-digit padding the codes
    /// also sort in index order.
    /// </summary>
    public const int CustomerCount = 30;
    public const int SupplierCount = 20;
    public const int ItemCount = 100;

    /// <summary>
    /// Returns an anonymous summary: branches and warehouses are the totals found or created, while
    /// customers, suppliers and items count only rows created in this call, so a second call
    /// reports zero for them.
    /// </summary>
    public static async Task<object> EnsureAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        DateTimeOffset now,
        bool force,
        CancellationToken ct)
    {
        // Removals are saved here, before the existence checks below run, so the removed
        // rows are added again below.
        if (force)
        {
            await ClearAsync(db, request.CompanyId, ct);
            await db.SaveChangesAsync(ct);
        }

        // Warehouses need the branch IDs and items need the warehouse list, so these steps must
        // run in this order.
        var branches = await EnsureBranchesAsync(db, request, now, ct);
        var warehouses = await EnsureWarehousesAsync(db, request, branches, ct);
        var customers = await EnsureCustomersAsync(db, request, now, ct);
        var suppliers = await EnsureSuppliersAsync(db, request, now, ct);
        var items = await EnsureItemsAsync(db, request, warehouses, now, ct);
        await EnsureExtraProjectsAsync(db, request, now, ct);
        // This is the final save. Until it runs, every AnyAsync and FirstOrDefaultAsync above
        // queries the database and does not see the entities added earlier in this call.
        await db.SaveChangesAsync(ct);

        return new
        {
            companyId = request.CompanyId,
            branches = branches.Count,
            warehouses = warehouses.Count,
            customers,
            suppliers,
            items,
            message = "تم تحميل بيانات Demo الحجم الكامل.",
        };
    }

    /// <summary>
    /// Only marks rows for deletion, and the caller's SaveChangesAsync commits them. It matches
    /// every party and product of the company whose code starts with a demo prefix, including rows
    /// made by hand that share a prefix.
    /// </summary>
    private static async Task ClearAsync(LanreRenDbContext db, Guid companyId, CancellationToken ct)
    {
        var vdParties = await db.Parties
            .Where(p => p.CompanyId == companyId &&
                (p.Code.StartsWith(CustomerPrefix) || p.Code.StartsWith(SupplierPrefix)))
            .ToListAsync(ct);
        var vdItems = await db.Products
            .Where(p => p.CompanyId == companyId && p.Code.StartsWith(ItemPrefix))
            .ToListAsync(ct);
        if (vdParties.Count > 0) db.Parties.RemoveRange(vdParties);
        if (vdItems.Count > 0) db.Products.RemoveRange(vdItems);
    }

    /// <summary>
    /// Returns the four branches in definition order, reusing any branch already saved under the
    /// same company and code.
    /// </summary>
    private static async Task<List<Branch>> EnsureBranchesAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        DateTimeOffset now,
        CancellationToken ct)
    {
        (string code, string name, bool isDefault)[] defs =
        [
            ("MAIN", "Main Branch", true),
            ("SALES", "Sales Branch", false),
            ("WH", "Warehouse Branch", false),
            ("SVC", "Service Branch", false),
        ];

        var result = new List<Branch>();
        foreach (var (code, name, isDefault) in defs)
        {
            var existing = await db.Branches.FirstOrDefaultAsync(b =>
                b.CompanyId == request.CompanyId && b.Code == code, ct);
            if (existing is null)
            {
                // A new branch is marked default only when its definition says so and the company
                // has no saved default branch; only MAIN carries the flag, so a company that
                // already has a default keeps it.
                existing = new Branch
                {
                    Id = Guid.NewGuid(),
                    TenantId = request.TenantId,
                    CompanyId = request.CompanyId,
                    Code = code,
                    Name = name,
                    LocalName = name,
                    IndustryCode = OperatingActivitySeedScope.ResolveCode(request.IndustryCode),
                    IsDefault = isDefault && !await db.Branches.AnyAsync(b =>
                        b.CompanyId == request.CompanyId && b.IsDefault, ct),
                    Status = "Active",
                    CreatedAt = now,
                };
                db.Branches.Add(existing);
            }
            else if (string.IsNullOrWhiteSpace(existing.IndustryCode))
            {
                // Existing branches keep their name and default flag; only a blank industry code
                // is filled in, and that change is written by the final save in EnsureAsync.
                existing.IndustryCode = OperatingActivitySeedScope.ResolveCode(request.IndustryCode);
            }
            result.Add(existing);
        }
        return result;
    }

    private static async Task<List<Warehouse>> EnsureWarehousesAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        IReadOnlyList<Branch> branches,
        CancellationToken ct)
    {
        // WH-A and WH-B belong to the WH branch and STORE to MAIN; EnsureBranchesAsync returns an
        // entry for every one of its four codes.
        var warehouseBranch = branches.FirstOrDefault(b => b.Code == "WH") ?? branches[0];
        var storeBranch = branches.FirstOrDefault(b => b.Code == "MAIN") ?? branches[0];
        (string code, string name, Guid branchId)[] defs =
        [
            ("WH-A", "Warehouse A", warehouseBranch.Id),
            ("WH-B", "Warehouse B", warehouseBranch.Id),
            ("STORE", "Store Front", storeBranch.Id),
        ];

        var result = new List<Warehouse>();
        foreach (var (code, name, branchId) in defs)
        {
            // An existing warehouse is read back and kept as it is, so its branch is not changed
            // even if it differs from the definition. The result keeps the order WH-A, WH-B,
            // STORE, and EnsureItemsAsync relies on that order.
            if (await db.Warehouses.AnyAsync(w => w.CompanyId == request.CompanyId && w.Code == code, ct))
            {
                result.Add(await db.Warehouses.FirstAsync(
                    w => w.CompanyId == request.CompanyId && w.Code == code, ct));
            }
            else
            {
                var warehouse = new Warehouse
                {
                    Id = Guid.NewGuid(),
                    TenantId = request.TenantId,
                    CompanyId = request.CompanyId,
                    BranchId = branchId,
                    Code = code,
                    Name = name,
                };
                db.Warehouses.Add(warehouse);
                result.Add(warehouse);
            }
        }
        return result;
    }

    private static async Task<int> EnsureCustomersAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        DateTimeOffset now,
        CancellationToken ct)
    {
        var created = 0;
        for (var i = 1; i <= CustomerCount; i++)
        {
            var code = $"{CustomerPrefix}{i:000}";
            // Skipping by code instead of stopping lets a partly seeded company be completed;
            // created counts only the new rows.
            if (await db.Parties.AnyAsync(p => p.CompanyId == request.CompanyId && p.Code == code, ct))
                continue;

            // Flags come from the index: every fifth customer is an individual, every seventh pays
            // cash, 1 to 5 are key accounts and 26 to 28 are overdue. Flags can overlap, and the
            // order of the ternaries decides: customer 28 is both cash and overdue, so it gets
            // Cash terms, a zero limit and the Cash segment but the Overdue group.
            var individual = i % 5 == 0;
            var cash = i % 7 == 0;
            var vip = i <= 5;
            var overdue = i is >= 26 and <= 28;

            // Non-key credit customers get 50,000 plus 1,000 per index, so customer 12 gets
            // 62,000. Customer 5 is both individual and key, so it has an individual name, a
            // key-account local name and a 500,000 limit.
            db.Parties.Add(new Party
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                ActivityCode = OperatingActivitySeedScope.ResolveCode(request.IndustryCode),
                Code = code,
                Kind = individual ? "Individual" : "Organization",
                Name = individual ? $"عميل فرد {i:000}" : $"شركة عميل {i:000}",
                LocalName = vip ? $"عميل كبير {i:000}" : null,
                IsCustomer = true,
                Email = $"customer{i:000}@demo.example",
                Phone = $"+9665{i:0000000}",
                Currency = request.CurrencyCode,
                PaymentTerms = cash ? "Cash" : overdue ? "Net60" : "Net30",
                CreditLimit = vip ? 500_000m : cash ? 0m : 50_000m + (i * 1000m),
                CustomerGroup = vip ? "Key" : overdue ? "Overdue" : "Standard",
                Segment = cash ? "Cash" : "Credit",
                ReceivableAccountCode = "1200",
                CreatedAt = now,
                UpdatedAt = now,
            });
            created++;
        }
        return created;
    }

    private static async Task<int> EnsureSuppliersAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        DateTimeOffset now,
        CancellationToken ct)
    {
        var created = 0;
        for (var i = 1; i <= SupplierCount; i++)
        {
            var code = $"{SupplierPrefix}{i:000}";
            if (await db.Parties.AnyAsync(p => p.CompanyId == request.CompanyId && p.Code == code, ct))
                continue;

            // Every fourth supplier (4, 8, 12, 16, 20) is an individual and every third (3, 6, up
            // to 18) gets Net45 terms; suppliers carry no phone, credit limit or group.
            db.Parties.Add(new Party
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                ActivityCode = OperatingActivitySeedScope.ResolveCode(request.IndustryCode),
                Code = code,
                Kind = i % 4 == 0 ? "Individual" : "Organization",
                Name = $"مورد {i:000}",
                IsSupplier = true,
                Email = $"supplier{i:000}@demo.example",
                Currency = request.CurrencyCode,
                PaymentTerms = i % 3 == 0 ? "Net45" : "Net30",
                PayableAccountCode = "2100",
                CreatedAt = now,
                UpdatedAt = now,
            });
            created++;
        }
        return created;
    }

    private static async Task<int> EnsureItemsAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        IReadOnlyList<Warehouse> warehouses,
        DateTimeOffset now,
        CancellationToken ct)
    {
        // Stock items default to the first warehouse, which is WH-A in the order built by
        // EnsureWarehousesAsync; service items get no default warehouse.
        var defaultWh = warehouses.FirstOrDefault()?.Id;
        string[] types = ["Stock", "Service", "Stock", "Stock", "Service"];
        string[] segments = ["Finished", "Raw", "SemiFinished", "Consumable", "Professional"];

        var created = 0;
        for (var i = 1; i <= ItemCount; i++)
        {
            var code = $"{ItemPrefix}{i:000}";
            if (await db.Products.AnyAsync(p => p.CompanyId == request.CompanyId && p.Code == code, ct))
                continue;

            // Both arrays are indexed by i modulo 5, so entry 0 is used for i = 5, 10 and so on.
            // Items with i % 5 of 1 or 4 are services, with segment Raw or Professional, and the
            // rest are stock.
            var type = types[i % types.Length];
            var segment = segments[i % segments.Length];
            // Cost rises by 3.5 per item from 53.50, and price is cost times 2.2 for services or
            // 1.65 for stock. Item 10 is stock with cost 85.00 and price 140.25; item 1 is a
            // service with cost 53.50 and price 117.70.
            var cost = 50m + (i * 3.5m);
            var price = cost * (type == "Service" ? 2.2m : 1.65m);

            // The barcode is 869 followed by the index padded to ten digits, every tenth item is
            // sold by the box, and lead time cycles from 3 to 16 days.
            db.Products.Add(new Product
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                ActivityCode = OperatingActivitySeedScope.ResolveCode(request.IndustryCode),
                Code = code,
                Name = type == "Service" ? $"خدمة {i:000}" : $"صنف {i:000}",
                Type = type,
                Segment = segment,
                ItemGroup = segment,
                Barcode = $"869{i:010}",
                UnitOfMeasure = i % 10 == 0 ? "BOX" : "EA",
                SalePrice = decimal.Round(price, 2),
                Cost = decimal.Round(cost, 2),
                LeadTimeDays = 3 + (i % 14),
                DefaultWarehouseId = type == "Stock" ? defaultWh : null,
                IncomeAccountCode = type == "Service" ? "4100" : "4000",
                ExpenseAccountCode = type == "Service" ? "5100" : "5000",
                Description = $"Demo item {i} — {segment}",
                CreatedAt = now,
            });
            created++;
        }
        return created;
    }

    /// <summary>
    /// Does not save; the projects are written by the final save in EnsureAsync.
    /// </summary>
    private static async Task EnsureExtraProjectsAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        DateTimeOffset now,
        CancellationToken ct)
    {
        // Takes the saved customer with the lowest code. The query reads the database, so
        // customers added earlier in this call but not yet saved are not seen; when none is found
        // the project is created without a customer.
        var customerId = await db.Parties.AsNoTracking()
            .Where(p => p.CompanyId == request.CompanyId && p.IsCustomer)
            .OrderBy(p => p.Code)
            .Select(p => p.Id)
            .FirstOrDefaultAsync(ct);

        // Only PRJ-03 to PRJ-05 are seeded here, each skipped if its code exists. Values scale
        // with i: PRJ-04 has a contract of 800,000, a budget of 600,000 and 40 percent progress,
        // and runs from six months before now to six months after.
        for (var i = 3; i <= 5; i++)
        {
            var code = $"PRJ-0{i}";
            if (await db.Projects.AnyAsync(p => p.CompanyId == request.CompanyId && p.Code == code, ct))
                continue;

            db.Projects.Add(new Project
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                ActivityCode = OperatingActivitySeedScope.ResolveCode(request.IndustryCode),
                Code = code,
                Name = $"مشروع Demo {i}",
                CustomerPartyId = customerId == Guid.Empty ? null : customerId,
                Status = "Active",
                Currency = request.CurrencyCode,
                ContractValue = 200_000m * i,
                BudgetAmount = 150_000m * i,
                ProgressPercent = 10m * i,
                StartDate = now.AddMonths(-6),
                EndDate = now.AddMonths(6),
            });
        }
    }
}
