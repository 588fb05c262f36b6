/*
 * Seeds an opt-in bakery demo data set for one company and skips the whole run once a recipe whose
 * code starts with the BK- prefix exists. EnsureAsync first resolves raw, finished and showroom
 * warehouses, then creates or reuses five products, and tunes the two finished goods. It then
 * stages a recipe, two shifts, a production order, a flour unit conversion, opening stock ledger
 * entries and, when a customer exists, a delivery route with a van warehouse and vehicle. Newly
 * created typed warehouses are saved at once; everything else is written by the single
 * SaveChangesAsync at the end.
 */
using LanreRen.Core.Bakery;
using LanreRen.Core.Crm;
using LanreRen.Core.Inventory;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

/// <summary>Opt-in رزمة ديمو لنشاط المخابز (بادئة BK-). يُنشئ مخازن نموذجية
/// (خام/تام/معرض) وأصنافاً وسجلّ مخزون افتتاحي وعمليات نموذجية. آمن ضد التكرار.</summary>
public static class ActivityBakeryDemoPack
{
    /// <summary>
    /// Marks every seeded code; the guard in EnsureAsync looks for it on recipe codes, so the saved
    /// recipe "BK-REC-BREAD" is what stops later runs.
    /// </summary>
    public const string Prefix = "BK-";

    /// <summary>
    /// Returns an anonymous summary object rather than a typed result, either the skip marker or
    /// the seeded summary, so callers can only serialize or inspect it loosely.
    /// </summary>
    public static async Task<object> EnsureAsync(
        LanreRenDbContext db, CompanyProvisionRequest request, DateTimeOffset now, CancellationToken ct)
    {
        // Only recipes are checked, so a run that failed before the final save leaves no recipe
        // and is retried in full; the warehouse and product helpers then find earlier rows by code
        // instead of duplicating them.
        if (await db.BakeryRecipes.AnyAsync(r => r.CompanyId == request.CompanyId && r.Code.StartsWith(Prefix), ct))
            return new { skipped = true, reason = "already_seeded" };

        // المخازن النموذجية أولاً — التعريفات تخزن الافتراضيات عليها
        var rawWarehouse = await EnsureTypedWarehouseAsync(db, request, "RM", "مخزن الخامات", "Raw", ct);
        // Resolved before products because each product stores its warehouse Id as
        // DefaultWarehouseId.
        var finishedWarehouse = await EnsureTypedWarehouseAsync(db, request, "FG", "منتج تام", "Finished", ct);
        var showroomWarehouse = await EnsureTypedWarehouseAsync(db, request, "SHOW", "معرض البيع", "Showroom", ct);
        // Takes the first customer party of the company; when there is none, the route, van
        // warehouse and vehicle below are not created.
        var customer = await db.Parties.FirstOrDefaultAsync(p => p.CompanyId == request.CompanyId && p.IsCustomer, ct);

        // The cost argument also drives the default sale price, e.g. flour at 18 gets 18 × 1.35 =
        // 24.30.
        var flour = await EnsureProductAsync(db, request, now, "BK-FLOUR", "دقيق", "RawMaterial", "KG", 18m, rawWarehouse.Id, ct);
        var yeast = await EnsureProductAsync(db, request, now, "BK-YEAST", "خميرة", "RawMaterial", "KG", 45m, rawWarehouse.Id, ct);
        var salt = await EnsureProductAsync(db, request, now, "BK-SALT", "ملح", "RawMaterial", "KG", 8m, rawWarehouse.Id, ct);
        var bread = await EnsureProductAsync(db, request, now, "BK-BREAD", "عيش بلدي", "FinishedProduct", "EA", 5m, finishedWarehouse.Id, ct);
        var bun = await EnsureProductAsync(db, request, now, "BK-FINO", "فينو", "FinishedProduct", "EA", 3m, finishedWarehouse.Id, ct);

        // تعريفات المواد لكل صنف
        bread.ShelfLifeDays = 2; bun.ShelfLifeDays = 3;
        // These assignments also apply to products that already existed, since the helper returns
        // the tracked entity and the final save writes the changes.
        bread.StandardCost = 3.2m; bun.StandardCost = 1.8m;
        bread.ReorderPoint = 100m; bun.ReorderPoint = 150m;
        bread.ItemGroup = "منتجات مخبز"; bun.ItemGroup = "منتجات مخبز";
        // Overrides the derived price: bread would otherwise be 5 × 1.35 = 6.75 and fino 3 × 1.35
        // = 4.05.
        bread.SalePrice = 5m; bun.SalePrice = 3m;

        // وصفة معتمدة + ورديات
        var recipe = new BakeryRecipe
        {
            Id = Guid.NewGuid(), TenantId = request.TenantId, CompanyId = request.CompanyId, BranchId = request.BranchId,
            Code = "BK-REC-BREAD", Name = "Baladi Bread Recipe", LocalName = "وصفة عيش بلدي", FinishedProductId = bread.Id,
            Version = "1.0", EffectiveFrom = now, BatchSize = 100m, YieldPercent = 98m, ExpectedWastePercent = 2m,
            ProcessMinutes = 90, State = "Approved", CreatedAt = now,
            Lines = new List<BakeryRecipeLine>
            {
                new() { Id = Guid.NewGuid(), IngredientProductId = flour.Id, Quantity = 50m, UnitOfMeasure = "KG" },
                new() { Id = Guid.NewGuid(), IngredientProductId = yeast.Id, Quantity = 1m, UnitOfMeasure = "KG" },
                new() { Id = Guid.NewGuid(), IngredientProductId = salt.Id, Quantity = 0.5m, UnitOfMeasure = "KG" }
            }
        };
        // The recipe lines (50 KG flour, 1 KG yeast, 0.5 KG salt per batch of 100) are saved with
        // the recipe as part of its Lines collection.
        db.BakeryRecipes.Add(recipe);
        db.BakeryShifts.AddRange(
            new BakeryShift { Id = Guid.NewGuid(), TenantId = request.TenantId, CompanyId = request.CompanyId, BranchId = request.BranchId, Code = "MORNING", Name = "Morning", StartTime = new TimeOnly(4, 0), EndTime = new TimeOnly(12, 0) },
            new BakeryShift { Id = Guid.NewGuid(), TenantId = request.TenantId, CompanyId = request.CompanyId, BranchId = request.BranchId, Code = "EVENING", Name = "Evening", StartTime = new TimeOnly(14, 0), EndTime = new TimeOnly(22, 0) });

        // أمر إنتاج معتمد تجريبي مع خطة مواد
        var order = new BakeryProductionOrder
        {
            Id = Guid.NewGuid(), TenantId = request.TenantId, CompanyId = request.CompanyId, BranchId = request.BranchId,
            Number = "BK-PO-0001", OrderDate = now, FinishedProductId = bread.Id, RecipeId = recipe.Id,
            PlannedQuantity = 500m, ExpectedWasteQuantity = 10m, SourceWarehouseId = rawWarehouse.Id,
            TargetWarehouseId = finishedWarehouse.Id, ShiftCode = "MORNING", State = "Approved", CreatedAt = now,
            MaterialLines = BakeryProductionRules.BuildMaterialPlan(recipe, 500m).ToList()
        };
        // The plan lines come from BakeryProductionRules rather than from the order, so each one
        // is pointed at the order Id here before the order is added.
        foreach (var line in order.MaterialLines) line.ProductionOrderId = order.Id;
        db.BakeryProductionOrders.Add(order);

        // تحويل وحدة: دقيق بالشوال
        db.ProductUnitConversions.Add(new ProductUnitConversion
        {
            Id = Guid.NewGuid(), TenantId = request.TenantId, CompanyId = request.CompanyId, BranchId = request.BranchId,
            ProductId = flour.Id, FromUnit = "SACK", ToUnit = "KG", Factor = 50m, CreatedAt = now
        });

        // مخزون افتتاحي: الدقيق/الخميرة/الملح في الخام، والمنتج التام في مخزن التام والمعرض
        db.StockLedger.AddRange(
            new StockLedgerEntry { Id = Guid.NewGuid(), TenantId = request.TenantId, CompanyId = request.CompanyId, BranchId = request.BranchId, ProductId = flour.Id, WarehouseId = rawWarehouse.Id, Quantity = 500m, BatchCode = "BK-OPEN-FLOUR", ExpiryDate = now.AddMonths(6), Reason = "Opening", OccurredAt = now },
            new StockLedgerEntry { Id = Guid.NewGuid(), TenantId = request.TenantId, CompanyId = request.CompanyId, BranchId = request.BranchId, ProductId = yeast.Id, WarehouseId = rawWarehouse.Id, Quantity = 20m, BatchCode = "BK-OPEN-YEAST", ExpiryDate = now.AddMonths(3), Reason = "Opening", OccurredAt = now },
            new StockLedgerEntry { Id = Guid.NewGuid(), TenantId = request.TenantId, CompanyId = request.CompanyId, BranchId = request.BranchId, ProductId = salt.Id, WarehouseId = rawWarehouse.Id, Quantity = 10m, BatchCode = "BK-OPEN-SALT", Reason = "Opening", OccurredAt = now },
            new StockLedgerEntry { Id = Guid.NewGuid(), TenantId = request.TenantId, CompanyId = request.CompanyId, BranchId = request.BranchId, ProductId = bread.Id, WarehouseId = finishedWarehouse.Id, Quantity = 200m, BatchCode = "BK-OPEN-BREAD", ExpiryDate = now.AddDays(2), Reason = "Opening", OccurredAt = now },
            new StockLedgerEntry { Id = Guid.NewGuid(), TenantId = request.TenantId, CompanyId = request.CompanyId, BranchId = request.BranchId, ProductId = bun.Id, WarehouseId = finishedWarehouse.Id, Quantity = 120m, BatchCode = "BK-OPEN-FINO", ExpiryDate = now.AddDays(3), Reason = "Opening", OccurredAt = now },
            new StockLedgerEntry { Id = Guid.NewGuid(), TenantId = request.TenantId, CompanyId = request.CompanyId, BranchId = request.BranchId, ProductId = bread.Id, WarehouseId = showroomWarehouse.Id, Quantity = 40m, BatchCode = "BK-SHOW-BREAD", ExpiryDate = now.AddDays(2), Reason = "ShowroomTransfer", OccurredAt = now },
            new StockLedgerEntry { Id = Guid.NewGuid(), TenantId = request.TenantId, CompanyId = request.CompanyId, BranchId = request.BranchId, ProductId = bun.Id, WarehouseId = showroomWarehouse.Id, Quantity = 30m, BatchCode = "BK-SHOW-FINO", ExpiryDate = now.AddDays(3), Reason = "ShowroomTransfer", OccurredAt = now }
        );

        // خط توصيل + عربة (مخزن van مرتبط بالمركبة)
        if (customer is not null)
        {
            // The single stop ties the found customer to the route at sequence 1 in the morning
            // slot.
            var route = new BakeryRoute
            {
                Id = Guid.NewGuid(), TenantId = request.TenantId, CompanyId = request.CompanyId, BranchId = request.BranchId,
                Code = "BK-RT-01", Name = "Cairo East Route", Area = "East", ExpectedMinutes = 180,
                Stops = new List<BakeryRouteStop> { new() { Id = Guid.NewGuid(), PartyId = customer.Id, Sequence = 1, DeliverySlot = "Morning" } }
            };
            db.BakeryRoutes.Add(route);
            // Added without checking for an existing VAN-01 warehouse; only the recipe guard keeps
            // it from being added again.
            var vanWarehouse = new LanreRen.Core.Inventory.Warehouse
            {
                Id = Guid.NewGuid(), TenantId = request.TenantId, CompanyId = request.CompanyId, BranchId = request.BranchId,
                Code = "VAN-01", Name = "Van Stock — Delivery 1", WarehouseKind = "Van"
            };
            db.Warehouses.Add(vanWarehouse);
            var vanVehicle = new BakeryVehicle { Id = Guid.NewGuid(), TenantId = request.TenantId, CompanyId = request.CompanyId, BranchId = request.BranchId, Code = "VAN-01", PlateNumber = "ABC 1234", Name = "Delivery Van 1", CapacityKg = 800m, WarehouseId = vanWarehouse.Id };
            // The van warehouse and vehicle reference each other: the vehicle holds WarehouseId
            // and the warehouse holds LinkedVehicleId, both set before the final save.
            vanWarehouse.LinkedVehicleId = vanVehicle.Id;
            db.BakeryVehicles.Add(vanVehicle);
        }

        // Writes everything staged in EnsureAsync and in EnsureProductAsync, plus renames made to
        // reused warehouses.
        await db.SaveChangesAsync(ct);
        // The counts in this summary are fixed literals, not counts of rows written; only the
        // warehouse codes are read from the resolved entities.
        return new { recipes = 1, operationalOrders = 1, products = 3, recentOrders = 2, staleOrders = 2, warehouses = new { raw = rawWarehouse.Code, finished = finishedWarehouse.Code, showroom = showroomWarehouse.Code } };
    }

    /// <summary>مخزن نموذجي بنوع محدد — إن وُجد مخزن بنفس الكود أو النوع يُحدَّث نوعه واسمه، وإلا يُعاد استخدام MAIN/POS، وإلا يُنشأ جديد.</summary>
    private static async Task<Warehouse> EnsureTypedWarehouseAsync(
        LanreRenDbContext db, CompanyProvisionRequest request, string code, string name, string kind, CancellationToken ct)
    {
        // Matches on either the requested code or the requested kind within the company, so an
        // existing warehouse of the same kind is renamed and kept even if its code differs.
        var existing = await db.Warehouses.FirstOrDefaultAsync(w => w.CompanyId == request.CompanyId && (w.Code == code || w.WarehouseKind == kind), ct);
        if (existing is not null) { existing.WarehouseKind = kind; existing.Name = name; return existing; }
        // Only Finished and Showroom have a fallback, to the warehouses coded MAIN and POS; Raw
        // goes straight to creation when nothing matched.
        var reuseCode = kind == "Finished" ? "MAIN" : kind == "Showroom" ? "POS" : null;
        var reuse = reuseCode is null ? null : await db.Warehouses.FirstOrDefaultAsync(
            w => w.CompanyId == request.CompanyId && w.Code == reuseCode, ct);
        // E.g. kind "Showroom" with no SHOW or Showroom warehouse but a POS warehouse: POS is
        // retyped to Showroom, renamed "معرض البيع" and returned with its code unchanged.
        if (reuse is not null) { reuse.WarehouseKind = kind; reuse.Name = name; return reuse; }
        var created = new Warehouse
        {
            Id = Guid.NewGuid(), TenantId = request.TenantId, CompanyId = request.CompanyId, BranchId = request.BranchId,
            Code = code, Name = name, WarehouseKind = kind
        };
        db.Warehouses.Add(created);
        // Saving here gives the new warehouse its row before later inserts, such as the van
        // warehouse and vehicle, are ordered together in one save.
        await db.SaveChangesAsync(ct); // قبل إنشاء عربة (قد تعيد العلاقة ترتيب الحفظ → FK)
        return created;
    }

    /// <summary>
    /// Looks a product up by company and code and returns it unchanged when found, so the name,
    /// kind, unit, cost and warehouse arguments only apply to new products.
    /// </summary>
    private static async Task<Product> EnsureProductAsync(
        LanreRenDbContext db, CompanyProvisionRequest request, DateTimeOffset now,
        string code, string name, string kind, string uom, decimal cost, Guid warehouseId, CancellationToken ct)
    {
        var existing = await db.Products.FirstOrDefaultAsync(p => p.CompanyId == request.CompanyId && p.Code == code, ct);
        if (existing is not null) return existing;
        // The same unit is used for stock, purchase, production and sales, and StandardCost starts
        // equal to Cost.
        var product = new Product
        {
            Id = Guid.NewGuid(), TenantId = request.TenantId, CompanyId = request.CompanyId, BranchId = request.BranchId,
            Code = code, Name = name, LocalName = name, Type = "Stock", ProductKind = kind,
            UnitOfMeasure = uom, PurchaseUnit = uom, ProductionUnit = uom, SalesUnit = uom,
            Cost = cost, StandardCost = cost, SalePrice = cost * 1.35m,
            DefaultWarehouseId = warehouseId, CreatedAt = now
        };
        // The product is only staged; it is written by the final SaveChangesAsync in EnsureAsync.
        db.Products.Add(product);
        return product;
    }
}
