/*
 * Seeds a company's starter master data, shaped by the industry code and country in a
 * CompanyProvisionRequest: tax code, payment terms, cost centers, warehouses, HR structure, sample
 * parties, products with a standard price list, employees, projects and assets. Each private
 * Ensure step looks up a row by company and code (or name) and queues an insert only when that row
 * is absent, so repeated runs leave existing data alone. The three public entry points run
 * different subsets of these steps on one shared DbContext and save once at the end. Rows queued
 * by earlier steps are therefore visible to later ones only through the change tracker. With
 * force, a fixed set of sample rows is deleted and saved first, so the steps recreate them.
 */
using LanreRen.Core.Activity;
using LanreRen.Core.Crm;
using LanreRen.Core.Health;
using LanreRen.Core.Hr;
using LanreRen.Core.Inventory;
using LanreRen.Core.Masters;
using LanreRen.Core.Tax;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

/// <summary>
/// حزمة تشغيل أولي لأي تصنيف عمل — كل جدول مستقل يتحقّق من «موجود» قبل الإدخال.
/// </summary>
public static class ActivityStarterKit
{
    /// <summary>ينشئ مخازن الفرع ومبنى المقر الرئيسي — يُحفظ فوراً.</summary>
    public static async Task EnsureBranchPremisesForCompanyAsync(
        LanreRenDbContext db, CompanyProvisionRequest request, CancellationToken ct)
    {
        // Only the warehouses and the headquarters building asset are queued here; nothing else is
        // touched.
        await EnsureBranchPremisesAsync(db, request, ct);
        // The premises step only queues rows, so this save is what writes them.
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// أساس تشغيلي بلا أصناف/ضرائب: مخازن، شروط دفع، مراكز تكلفة، هيكل موارد بشرية، وعملاء وموردون.
    /// </summary>
    public static async Task EnsureOperationalBaselinesForCompanyAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        DateTimeOffset now,
        CancellationToken ct)
    {
        // Resolved once and passed down: pack picks the second customer's name, and industry
        // drives the HR bundle and whether an insurance payer is seeded.
        var pack = CoaActivityTemplates.ResolvePack(request.IndustryCode);
        var industry = ActivityTaxonomy.Resolve(request.IndustryCode);

        // These are the same steps as EnsureAsync without tax, catalog, employees and operational
        // masters. Each step looks for existing codes in the database, not among pending inserts.
        await EnsureBranchPremisesAsync(db, request, ct);
        await EnsurePaymentTermsAsync(db, request, ct);
        await EnsureCostCentersAsync(db, request, ct);
        await EnsureHrOrgAsync(db, request, pack, industry, ct);
        await EnsurePartiesAsync(db, request, pack, industry, now, ct);
        // One save commits everything the five steps queued; if it throws, none of them is
        // written.
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// ForceClearAsync deletes parties whose names match these entries, ignoring case. The walk-in
    /// customer and the insurance payer seeded by EnsurePartiesAsync are not listed, so a forced
    /// run keeps them and then skips re-adding them.
    /// </summary>
    public static readonly string[] SamplePartyNames =
        { "عميل تجريبي", "عميل جملة", "عميل تجزئة", "مورد تجريبي", "مورد خدمات" };
    /// <summary>
    /// These are the product codes ForceClearAsync removes, compared ignoring case. Together they
    /// cover every code EnsureCatalogAsync can add for any pack.
    /// </summary>
    public static readonly string[] SampleProductCodes =
        { "SRV-01", "SRV-02", "SRV-03", "STK-01", "STK-02", "STK-03" };

    /// <summary>
    /// This is the full seeding path. When force is true, the sample rows are deleted and saved
    /// before any step runs, so the existence checks below find them gone and insert fresh copies
    /// with the current pack's names and prices.
    /// </summary>
    public static async Task EnsureAsync(LanreRenDbContext db, CompanyProvisionRequest request, DateTimeOffset now, bool force, CancellationToken ct)
    {
        var pack = CoaActivityTemplates.ResolvePack(request.IndustryCode);
        var industry = ActivityTaxonomy.Resolve(request.IndustryCode);
        // Example: CountryCode " sa " trims and upper-cases to "SA" and yields 0.15.
        var vatRate = VatRateFor(request.CountryCode);

        if (force)
        {
            await ForceClearAsync(db, request.CompanyId, ct);
        }

        // Order matters in two places. Premises runs before the catalog, so the catalog's
        // warehouse helper finds MAIN and POS among tracked rows and the premises names are kept.
        // Products are also queued before the catalog builds its price list from tracked entries.
        // Apart from that warehouse helper, each step sees only saved rows, so asking for the same
        // code twice in one call would queue it twice.
        await EnsureTaxAsync(db, request, vatRate, ct);
        await EnsurePaymentTermsAsync(db, request, ct);
        await EnsureCostCentersAsync(db, request, ct);
        await EnsureBranchPremisesAsync(db, request, ct);
        await EnsureHrOrgAsync(db, request, pack, industry, ct);
        await EnsurePartiesAsync(db, request, pack, industry, now, ct);
        await EnsureCatalogAsync(db, request, pack, industry.NameAr, now, ct);
        await EnsureEmployeesAsync(db, request, pack, now, ct);
        await EnsureOpsMastersAsync(db, request, pack, now, ct);

        // This single save writes every step queued after the optional clear; the clear itself is
        // already committed by its own save.
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Maps a country code to a VAT rate after trimming and upper-casing. A null code stays null
    /// through the null-conditional calls and, like every other unmatched value, falls to 0.14.
    /// </summary>
    private static decimal VatRateFor(string countryCode) => countryCode?.Trim().ToUpperInvariant() switch
    {
        "SA" => 0.15m,
        "AE" => 0.05m,
        _ => 0.14m,
    };

    /// <summary>
    /// Deletes only rows the seed steps create under fixed codes: the MAIN and POS warehouses (not
    /// WH-OPS or SITE-01), the listed departments, positions and leave types, EMP-01 to EMP-03,
    /// PRJ-01 and PRJ-02, and AST-01 and AST-02 (not BLDG-HQ). Tax codes, payment terms, cost
    /// centers and price lists are left untouched.
    /// </summary>
    private static async Task ForceClearAsync(LanreRenDbContext db, Guid companyId, CancellationToken ct)
    {
        // The name and code matching runs in memory after ToListAsync, so every party and product
        // of the company is loaded before filtering. The other tables match exact codes inside the
        // query.
        var parties = (await db.Parties.Where(p => p.CompanyId == companyId).ToListAsync(ct))
            .Where(p => SamplePartyNames.Contains(p.Name, StringComparer.OrdinalIgnoreCase)).ToList();
        var products = (await db.Products.Where(p => p.CompanyId == companyId).ToListAsync(ct))
            .Where(p => SampleProductCodes.Contains(p.Code, StringComparer.OrdinalIgnoreCase)).ToList();
        var warehouses = await db.Warehouses.Where(w => w.CompanyId == companyId && (w.Code == "MAIN" || w.Code == "POS")).ToListAsync(ct);
        var depts = await db.HrDepartments.Where(d => d.CompanyId == companyId && (d.Code == "ADM" || d.Code == "FIN" || d.Code == "OPS" || d.Code == "HR" || d.Code == "SALES")).ToListAsync(ct);
        var positions = await db.HrPositions.Where(p => p.CompanyId == companyId && (p.Code == "MGR" || p.Code == "ACC" || p.Code == "SAL" || p.Code == "WRH")).ToListAsync(ct);
        var leave = await db.LeaveTypes.Where(l => l.CompanyId == companyId && (l.Code == "ANNUAL" || l.Code == "SICK" || l.Code == "UNPAID")).ToListAsync(ct);
        var employees = await db.Employees.Where(e => e.CompanyId == companyId && (e.Code == "EMP-01" || e.Code == "EMP-02" || e.Code == "EMP-03")).ToListAsync(ct);
        var projects = await db.Projects.Where(p => p.CompanyId == companyId && (p.Code == "PRJ-01" || p.Code == "PRJ-02")).ToListAsync(ct);
        var assets = await db.Assets.Where(a => a.CompanyId == companyId && (a.Code == "AST-01" || a.Code == "AST-02")).ToListAsync(ct);

        // RemoveRange is skipped for empty lists. Removal only marks the entities as deleted until
        // the save below.
        if (parties.Count > 0) db.Parties.RemoveRange(parties);
        if (products.Count > 0) db.Products.RemoveRange(products);
        if (warehouses.Count > 0) db.Warehouses.RemoveRange(warehouses);
        if (depts.Count > 0) db.HrDepartments.RemoveRange(depts);
        if (positions.Count > 0) db.HrPositions.RemoveRange(positions);
        if (leave.Count > 0) db.LeaveTypes.RemoveRange(leave);
        if (employees.Count > 0) db.Employees.RemoveRange(employees);
        if (projects.Count > 0) db.Projects.RemoveRange(projects);
        if (assets.Count > 0) db.Assets.RemoveRange(assets);
        // Saved here, before EnsureAsync continues, because the following existence checks query
        // the database and would otherwise still see rows that were only marked for deletion.
        await db.SaveChangesAsync(ct);
    }

    private static async Task EnsureTaxAsync(LanreRenDbContext db, CompanyProvisionRequest request, decimal vatRate, CancellationToken ct)
    {
        // Any tax code for the company, whatever its code, ends this step. A single VAT code is
        // therefore seeded only for a company that has none, and existing rates stay as they are.
        if (await db.TaxCodes.AnyAsync(t => t.CompanyId == request.CompanyId, ct)) return;
        // The code is derived from the rate: 0.05 gives VAT5, 0.15 gives VAT15, and any other
        // rate, such as the 0.14 default, gives VAT14.
        var code = vatRate == 0.05m ? "VAT5" : vatRate == 0.15m ? "VAT15" : "VAT14";
        db.TaxCodes.Add(new TaxCode
        {
            Id = Guid.NewGuid(),
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            BranchId = request.BranchId,
            Code = code,
            Name = "ضريبة القيمة المضافة",
            Rate = vatRate,
            CountryCode = request.CountryCode,
        });
    }

    private static async Task EnsurePaymentTermsAsync(LanreRenDbContext db, CompanyProvisionRequest request, CancellationToken ct)
    {
        // Each term is checked separately by company and code, so a company missing only NET30
        // gets just that one.
        async Task AddIfMissing(string code, string name, int days, bool isDefault)
        {
            if (await db.PaymentTerms.AnyAsync(t => t.CompanyId == request.CompanyId && t.Code == code, ct)) return;
            db.PaymentTerms.Add(new PaymentTerm
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Code = code,
                Name = name,
                DueDays = days,
                IsDefault = isDefault,
                Status = "Active",
            });
        }

        await AddIfMissing("CASH", "نقدي", 0, false);
        // NET14 is flagged as the default term. The flag is set only when the row is created;
        // existing terms are not changed.
        await AddIfMissing("NET14", "آجل 14 يوماً", 14, true);
        await AddIfMissing("NET30", "آجل 30 يوماً", 30, false);
    }

    private static async Task EnsureCostCentersAsync(LanreRenDbContext db, CompanyProvisionRequest request, CancellationToken ct)
    {
        // Uses the same per-code check as payment terms. ADM, FIN, OPS and SALES are the codes
        // later written as CostCenterCode on the seeded employees, projects and assets.
        async Task AddIfMissing(string code, string name)
        {
            if (await db.CostCenters.AnyAsync(c => c.CompanyId == request.CompanyId && c.Code == code, ct)) return;
            db.CostCenters.Add(new CostCenter
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Code = code,
                Name = name,
                Status = "Active",
            });
        }

        await AddIfMissing("ADM", "الإدارة");
        await AddIfMissing("FIN", "المالية");
        await AddIfMissing("OPS", "التشغيل");
        await AddIfMissing("SALES", "المبيعات");
    }

    private static async Task EnsureBranchPremisesAsync(LanreRenDbContext db, CompanyProvisionRequest request, CancellationToken ct)
    {
        // Checks the database only, so within one EnsureAsync call it is the catalog's own
        // warehouse helper that keeps MAIN and POS from being queued twice.
        async Task AddWarehouse(string code, string name)
        {
            if (await db.Warehouses.AnyAsync(w => w.CompanyId == request.CompanyId && w.Code == code, ct)) return;
            db.Warehouses.Add(new Warehouse
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Code = code,
                Name = name,
            });
        }

        // Every company gets these three warehouses. ForceClearAsync removes MAIN and POS but not
        // WH-OPS, and none of them is rewritten when it already exists.
        await AddWarehouse("MAIN", "المخزن الرئيسي");
        await AddWarehouse("POS", "مخزن التشغيل / نقطة البيع");
        await AddWarehouse("WH-OPS", "مخزن العمليات");

        // The building's acquisition and in-service dates come from the current UTC clock, set two
        // years back, because this step receives no timestamp. Its depreciable amount is 2,500,000
        // − 250,000 = 2,250,000 over 240 months, i.e. 20 years.
        if (!await db.Assets.AnyAsync(a => a.CompanyId == request.CompanyId && a.Code == "BLDG-HQ", ct))
        {
            db.Assets.Add(new Asset
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Code = "BLDG-HQ",
                Name = "المبنى الرئيسي — المقر",
                Status = "InService",
                Category = "مباني",
                AcquisitionDate = DateTimeOffset.UtcNow.AddYears(-2),
                InServiceDate = DateTimeOffset.UtcNow.AddYears(-2),
                OriginalCost = 2_500_000,
                SalvageValue = 250_000,
                UsefulLifeMonths = 240,
                DepreciationMethod = "SL",
                AssetAccountCode = "1500",
                AccumDepAccountCode = "1590",
                ExpenseAccountCode = "5300",
                CostCenterCode = "ADM",
            });
        }
    }

    private static async Task EnsureHrOrgAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        string pack,
        ActivityNode industry,
        CancellationToken ct)
    {
        // Departments and positions come from a registry keyed by the industry and its resolved
        // catalog, so the set of codes varies by activity. Only the leave types are fixed here.
        var hrBundle = ActivityHrPositionRegistry.Resolve(industry, ActivityCatalog.Resolve(industry));
        async Task AddDept(string code, string name)
        {
            if (await db.HrDepartments.AnyAsync(d => d.CompanyId == request.CompanyId && d.Code == code, ct)) return;
            db.HrDepartments.Add(new HrDepartment
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Code = code,
                Name = name,
                Status = "Active",
            });
        }

        async Task AddPosition(string code, string name, string dept, string grade)
        {
            if (await db.HrPositions.AnyAsync(p => p.CompanyId == request.CompanyId && p.Code == code, ct)) return;
            db.HrPositions.Add(new HrPosition
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Code = code,
                Name = name,
                DepartmentCode = dept,
                JobGrade = grade,
                Status = "Active",
            });
        }

        async Task AddLeave(string code, string name, bool paid, int days)
        {
            if (await db.LeaveTypes.AnyAsync(l => l.CompanyId == request.CompanyId && l.Code == code, ct)) return;
            db.LeaveTypes.Add(new LeaveType
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Code = code,
                Name = name,
                Paid = paid,
                MaxDaysPerYear = days,
                Status = "Active",
            });
        }

        // Departments are queued before positions. Each position records its department only by
        // code.
        foreach (var d in hrBundle.Departments)
        {
            await AddDept(d.Code, d.NameAr);
        }

        foreach (var p in hrBundle.Positions)
        {
            await AddPosition(p.Code, p.NameAr, p.DepartmentCode, p.JobGrade);
        }

        // Leave types are the same for every industry: 21 paid annual days, 15 paid sick days and
        // up to 30 unpaid days per year.
        await AddLeave("ANNUAL", "إجازة سنوية", true, 21);
        await AddLeave("SICK", "إجازة مرضية", true, 15);
        await AddLeave("UNPAID", "إجازة بدون راتب", false, 30);
    }

    private static async Task EnsurePartiesAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        string pack,
        ActivityNode industry,
        DateTimeOffset now,
        CancellationToken ct)
    {
        // Parties are matched by exact name rather than by code, so renaming a seeded party makes
        // the next run add it again.
        async Task AddParty(string name, bool customer, bool supplier, string email)
        {
            if (await db.Parties.AnyAsync(p => p.CompanyId == request.CompanyId && p.Name == name, ct)) return;
            db.Parties.Add(new Party
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Kind = "Organization",
                Name = name,
                IsCustomer = customer,
                IsSupplier = supplier,
                Email = email,
                CreatedAt = now,
            });
        }

        await AddParty("عميل تجريبي", customer: true, supplier: false, "customer@example.local");
        // Retail packs get a retail customer and all other packs a wholesale one. Both names are
        // in SamplePartyNames, so a forced run after a pack change deletes both and adds the one
        // for the current pack.
        await AddParty(pack == "retail" ? "عميل تجزئة" : "عميل جملة", true, false, "customer2@example.local");
        await AddParty("عميل نقدي", true, false, "walkin@example.local");
        await AddParty("مورد تجريبي", false, true, "supplier@example.local");
        await AddParty("مورد خدمات", false, true, "vendor-svc@example.local");

        // The insurance payer is added as a customer only when the health capability check passes
        // for the industry's code and category, with no extra capability flags passed.
        if (HealthCapability.IsLive(industry.Code, industry.Category, Array.Empty<string>()))
            await AddParty("جهة تأمين تجريبية", true, false, "payer@example.local");
    }

    private static async Task EnsureCatalogAsync(LanreRenDbContext db, CompanyProvisionRequest request, string pack, string industryNameAr, DateTimeOffset now, CancellationToken ct)
    {
        // Products are keyed by company and code. The same codes carry different names and prices
        // per pack, so the first pack seeded for a company keeps its rows until a forced run
        // clears them.
        async Task AddProduct(string code, string name, string type, string segment, decimal sale, decimal cost, int lead)
        {
            if (await db.Products.AnyAsync(p => p.CompanyId == request.CompanyId && p.Code == code, ct)) return;
            db.Products.Add(new Product
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Code = code,
                Name = name,
                Type = type,
                Segment = segment,
                LeadTimeDays = lead,
                SalePrice = sale,
                Cost = cost,
                CreatedAt = now,
            });
        }

        async Task AddWarehouse(string code, string name)
        {
            // Same check as EnsureBranchPremisesAsync, plus the tracked rows, so a MAIN or POS
            // already queued by premises in this call is not queued a second time.
            if (db.Warehouses.Local.Any(w => w.CompanyId == request.CompanyId && w.Code == code)) return;
            if (await db.Warehouses.AnyAsync(w => w.CompanyId == request.CompanyId && w.Code == code, ct)) return;
            db.Warehouses.Add(new Warehouse
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Code = code,
                Name = name,
            });
        }

        // The services pack gets three service items and no warehouses from this step. Retail and
        // the fallback branch (any other pack) each add three stock items, one service item and
        // warehouse names of their own. Example: a retail company gets STK-01 at sale 50 and cost
        // 30 with a 3-day lead time.
        if (pack == "services")
        {
            await AddProduct("SRV-01", $"استشارة {industryNameAr}", "Service", "خدمات", 1500m, 0m, 0);
            await AddProduct("SRV-02", "تنفيذ مشروع", "Service", "خدمات", 5000m, 0m, 0);
            await AddProduct("SRV-03", "صيانة ودعم", "Service", "خدمات", 800m, 0m, 0);
        }
        else if (pack == "retail")
        {
            await AddProduct("STK-01", "صنف رف أ", "Stock", "بضاعة", 50m, 30m, 3);
            await AddProduct("STK-02", "صنف رف ب", "Stock", "بضاعة", 120m, 70m, 3);
            await AddProduct("STK-03", "صنف عرض", "Stock", "بضاعة", 250m, 150m, 5);
            await AddProduct("SRV-01", "خدمة تركيب", "Service", "خدمات", 100m, 0m, 0);
            // These are skipped when premises has already queued or saved MAIN and POS; in that
            // case the premises names stay.
            await AddWarehouse("MAIN", "مخزن المحل");
            await AddWarehouse("POS", "مخزن نقطة البيع");
        }
        else
        {
            await AddProduct("STK-01", "صنف تجاري أ", "Stock", "بضاعة", 500m, 300m, 7);
            await AddProduct("STK-02", "صنف تجاري ب", "Stock", "بضاعة", 900m, 550m, 10);
            await AddProduct("STK-03", "صنف جملة", "Stock", "بضاعة", 1500m, 900m, 14);
            await AddProduct("SRV-01", "شحن وتوصيل", "Service", "خدمات", 200m, 0m, 0);
            await AddWarehouse("MAIN", "المخزن الرئيسي");
            await AddWarehouse("POS", "مخزن فرعي");
        }

        // The standard selling list is created once per company, in the request's currency, and
        // marked as default. If it already exists, its items are left as they are.
        if (!await db.PriceLists.AnyAsync(l => l.CompanyId == request.CompanyId && l.Code == "STD", ct))
        {
            var priceListId = Guid.NewGuid();
            db.PriceLists.Add(new PriceList
            {
                Id = priceListId,
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Code = "STD",
                Name = "قائمة البيع القياسية",
                Currency = request.CurrencyCode,
                Kind = "Selling",
                IsDefault = true,
                Status = "Active",
            });
            // Saved products are read without query filters or tracking, taking the first five by
            // code. Products queued earlier in this call are not in the database yet; they come
            // from the change tracker below.
            var products = await db.Products.IgnoreQueryFilters().AsNoTracking()
                .Where(p => p.CompanyId == request.CompanyId)
                .OrderBy(p => p.Code)
                .Take(5)
                .ToListAsync(ct);
            // Picks up the products AddProduct added in this call, plus any of the company's
            // products the context already tracks.
            var localExtra = db.ChangeTracker.Entries<Product>()
                .Where(e => e.Entity.CompanyId == request.CompanyId)
                .Select(e => e.Entity)
                .ToList();
            // Saved rows come first, then tracked ones. Grouping by Id drops a product that
            // appears in both lists, and the result is capped at five. Example: on a fresh
            // services company nothing is saved yet, so the three queued SRV items become the
            // three entries.
            foreach (var product in products.Concat(localExtra)
                         .GroupBy(x => x.Id)
                         .Select(g => g.First())
                         .Take(5))
            {
                // A product without a positive sale price is listed at 100. The services items
                // above get 1500, 5000 and 800.
                db.PriceListItems.Add(new PriceListItem
                {
                    Id = Guid.NewGuid(),
                    PriceListId = priceListId,
                    ProductId = product.Id,
                    Rate = product.SalePrice > 0 ? product.SalePrice : 100m,
                });
            }
        }
    }

    private static async Task EnsureEmployeesAsync(LanreRenDbContext db, CompanyProvisionRequest request, string pack, DateTimeOffset now, CancellationToken ct)
    {
        // Employees are keyed by company and code, hired six months before now, with salary
        // currency and nationality taken from the request. The cost center is derived from the
        // department name: the finance name maps to FIN, both sales names to SALES, and anything
        // else, such as EMP-01's general administration, to ADM.
        async Task AddEmployee(string code, string name, string title, string dept, decimal salary)
        {
            if (await db.Employees.AnyAsync(e => e.CompanyId == request.CompanyId && e.Code == code, ct)) return;
            db.Employees.Add(new Employee
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Code = code,
                Name = name,
                Status = "Active",
                JobTitle = title,
                Department = dept,
                CostCenterCode = dept switch { "المالية" => "FIN", "المبيعات" or "مبيعات التجزئة" => "SALES", _ => "ADM" },
                HireDate = now.AddMonths(-6),
                BasicSalary = salary,
                PayFrequency = "Monthly",
                SalaryCurrency = request.CurrencyCode,
                Nationality = request.CountryCode,
            });
        }

        await AddEmployee("EMP-01", "أحمد المدير", "مدير عام", "الإدارة العامة", 15000);
        await AddEmployee("EMP-02", "سارة المحاسبة", "محاسب", "المالية", 8000);
        // For retail, the third employee gets the retail sales department name, which still maps
        // to the SALES cost center. Other packs get the general sales name.
        await AddEmployee("EMP-03", pack == "retail" ? "محمود البائع" : "خالد المبيعات",
            pack == "retail" ? "كاشير / بائع" : "مندوب مبيعات", pack == "retail" ? "مبيعات التجزئة" : "المبيعات", 5500);
    }

    private static async Task EnsureOpsMastersAsync(LanreRenDbContext db, CompanyProvisionRequest request, string pack, DateTimeOffset now, CancellationToken ct)
    {
        // PRJ-01 takes one of three shapes. Construction activities get a Milestone contract of
        // 2,500,000 with a 1,800,000 budget, 10 percent retention and a 250,000 advance.
        // Otherwise, a services pack gets a Fixed 100,000 project and every other pack a
        // TimeMaterial 25,000 one.
        if (!await db.Projects.AnyAsync(p => p.CompanyId == request.CompanyId && p.Code == "PRJ-01", ct))
        {
            // The construction check uses the raw industry code from the request, not the resolved
            // pack.
            var construction = ConstructionOps.IsConstructionActivity(request.IndustryCode);
            db.Projects.Add(new Project
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Code = "PRJ-01",
                Name = construction ? "عقد إنشاء تجريبي" : pack == "services" ? "مشروع استشاري تجريبي" : "مشروع تشغيلي تجريبي",
                Status = "Active",
                ProjectType = construction ? "Construction" : pack == "services" ? "Service" : "Internal",
                Currency = request.CurrencyCode,
                BillingType = construction ? "Milestone" : pack == "services" ? "Fixed" : "TimeMaterial",
                ContractValue = construction ? 2_500_000 : pack == "services" ? 100_000 : 25_000,
                BudgetAmount = construction ? 1_800_000 : pack == "services" ? 70_000 : 15_000,
                RevisedBudget = construction ? 1_800_000 : 0,
                RetentionPercent = construction ? 10 : 0,
                AdvanceAmount = construction ? 250_000 : 0,
                ProgressPercent = construction ? 15 : 0,
                SiteName = construction ? "موقع المشروع التجريبي" : null,
                ContractNumber = construction ? "CTR-2026-001" : null,
                ClientReference = construction ? "REF-CLIENT-01" : null,
                CostCenterCode = "OPS",
                StartDate = now.AddMonths(-1),
            });
        }

        if (ConstructionOps.IsConstructionActivity(request.IndustryCode))
        {
            // BOQ lines are added only when PRJ-01 is found in the database and has no WBS nodes
            // yet, so an existing breakdown is never extended.
            var project = await db.Projects.FirstOrDefaultAsync(p => p.CompanyId == request.CompanyId && p.Code == "PRJ-01", ct);
            if (project is not null && !await db.ProjectWbsNodes.AnyAsync(w => w.ProjectId == project.Id, ct))
            {
                var w1 = new ProjectWbsNode
                {
                    Id = Guid.NewGuid(),
                    TenantId = request.TenantId,
                    CompanyId = request.CompanyId,
                    BranchId = request.BranchId,
                    ProjectId = project.Id,
                    Code = "BOQ-01",
                    Name = "أعمال ترابية",
                    Quantity = 1200,
                    UnitRate = 85,
                    UnitOfMeasure = "M3",
                    MeasuredQty = 180,
                    ProgressPercent = 15,
                    Status = "Open",
                };
                // SyncBoqPlannedCost is called after each node's quantity, rate, measured quantity
                // and progress are set, and before the pair is queued. BOQ-01 is 1,200 M3 at 85
                // per unit with 180 measured; BOQ-02 is 450 M3 at 1,200 with 40 measured.
                ConstructionOps.SyncBoqPlannedCost(w1);
                var w2 = new ProjectWbsNode
                {
                    Id = Guid.NewGuid(),
                    TenantId = request.TenantId,
                    CompanyId = request.CompanyId,
                    BranchId = request.BranchId,
                    ProjectId = project.Id,
                    Code = "BOQ-02",
                    Name = "خرسانة مسلحة",
                    Quantity = 450,
                    UnitRate = 1200,
                    UnitOfMeasure = "M3",
                    MeasuredQty = 40,
                    ProgressPercent = 9,
                    Status = "Open",
                };
                ConstructionOps.SyncBoqPlannedCost(w2);
                db.ProjectWbsNodes.AddRange(w1, w2);
            }

            // Construction companies also get a site warehouse, checked against the database like
            // the premises warehouses.
            if (!await db.Warehouses.AnyAsync(w => w.CompanyId == request.CompanyId && w.Code == "SITE-01", ct))
            {
                db.Warehouses.Add(new Warehouse
                {
                    Id = Guid.NewGuid(),
                    TenantId = request.TenantId,
                    CompanyId = request.CompanyId,
                    BranchId = request.BranchId,
                    Code = "SITE-01",
                    Name = "مخزن الموقع",
                });
            }
        }

        // A second project, an annual Retainer with contract 36,000 and budget 24,000, exists only
        // for the services pack.
        if (pack == "services" && !await db.Projects.AnyAsync(p => p.CompanyId == request.CompanyId && p.Code == "PRJ-02", ct))
        {
            db.Projects.Add(new Project
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Code = "PRJ-02",
                Name = "عقد صيانة سنوي",
                Status = "Active",
                ProjectType = "Retainer",
                Currency = request.CurrencyCode,
                BillingType = "TimeMaterial",
                ContractValue = 36_000,
                BudgetAmount = 24_000,
                CostCenterCode = "OPS",
                StartDate = now.AddMonths(-2),
            });
        }

        // AST-01 is seeded for every pack; only its name differs for retail. Its depreciable
        // amount is 50,000 − 5,000 = 45,000 over 60 months, and its dates use the passed-in now
        // rather than the clock.
        if (!await db.Assets.AnyAsync(a => a.CompanyId == request.CompanyId && a.Code == "AST-01", ct))
        {
            db.Assets.Add(new Asset
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Code = "AST-01",
                Name = pack == "retail" ? "أثاث المحل" : "أجهزة مكتبية",
                Status = "InService",
                Category = "معدات",
                AcquisitionDate = now.AddYears(-1),
                InServiceDate = now.AddYears(-1),
                OriginalCost = 50_000,
                SalvageValue = 5_000,
                UsefulLifeMonths = 60,
                DepreciationMethod = "SL",
                AssetAccountCode = "1500",
                AccumDepAccountCode = "1590",
                ExpenseAccountCode = "5300",
                CostCenterCode = "ADM",
            });
        }

        // The pattern binds before &&, so this reads as (pack is "trading" or "retail") and no
        // AST-02 exists. For other packs the database is not queried at all.
        if (pack is "trading" or "retail" && !await db.Assets.AnyAsync(a => a.CompanyId == request.CompanyId && a.Code == "AST-02", ct))
        {
            // The vehicle's depreciable amount is 120,000 − 20,000 = 100,000 over 60 months,
            // starting 18 months before now and charged to the OPS cost center.
            db.Assets.Add(new Asset
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Code = "AST-02",
                Name = "سيارة نقل",
                Status = "InService",
                Category = "مركبات",
                AcquisitionDate = now.AddMonths(-18),
                InServiceDate = now.AddMonths(-18),
                OriginalCost = 120_000,
                SalvageValue = 20_000,
                UsefulLifeMonths = 60,
                DepreciationMethod = "SL",
                AssetAccountCode = "1500",
                AccumDepAccountCode = "1590",
                ExpenseAccountCode = "5300",
                CostCenterCode = "OPS",
            });
        }
    }
}
