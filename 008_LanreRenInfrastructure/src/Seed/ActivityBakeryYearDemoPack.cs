/*
 * Seeds one company with a year of bakery activity: for each of the last twelve months it queues a
 * flour purchase, a production order with its bread receipt, showroom transfers, a sales order,
 * waste and quality records, an optional dispatch run, a posted invoice and the stock issue for
 * that invoice. Every header number and stock batch code it writes starts with the shared prefix.
 * EnsureAsync uses the prefix to detect an earlier run, and ClearAsync uses it to find the rows to
 * delete. EnsureAsync builds on the base bakery pack, queues everything on the context and saves
 * once after the loop, then tags the company.
 */
using LanreRen.Core.Bakery;
using LanreRen.Core.Commercial;
using LanreRen.Core.Crm;
using LanreRen.Core.Inventory;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

public static class ActivityBakeryYearDemoPack
{
    /// <summary>
    /// Prefix for every seeded document number and batch code. Changing it would stop both the skip
    /// check and ClearAsync from matching rows written under the old prefix.
    /// </summary>
    public const string DocPrefix = "BKY-";

    /// <summary>
    /// Returns an anonymous summary: either a skip reason or per-document counts. It depends on
    /// data that must already exist or be created by the base pack, namely products BK-BREAD,
    /// BK-FINO and BK-FLOUR, a BK- recipe and raw and finished warehouses. The First and FirstAsync
    /// calls throw if any of these is missing. reportProgress is optional and receives a percentage
    /// with a message.
    /// </summary>
    public static async Task<object> EnsureAsync(LanreRenDbContext db, CompanyProvisionRequest request, DateTimeOffset now, bool force, CancellationToken ct, Action<int, string>? reportProgress = null)
    {
        // ClearAsync saves its deletions before returning, so the order check below finds no
        // prefixed orders and a forced run goes on to seed again.
        if (force)
            await ClearAsync(db, request.CompanyId, ct);

        // Only sales orders are checked. If any prefixed order exists for the company, the whole
        // year is treated as already seeded.
        if (await db.Orders.AnyAsync(o => o.CompanyId == request.CompanyId && o.Number.StartsWith(DocPrefix), ct))
            return new { skipped = true, reason = "Bakery year demo already seeded." };

        // The base pack supplies the products, warehouses, recipe, customers, route and vehicle
        // that the queries below read back.
        await ActivityBakeryDemoPack.EnsureAsync(db, request, now, ct);
        reportProgress?.Invoke(10, "أنشئت الحزمة الأساسية — جاري شهور السنة...");

        var warehouses = await db.Warehouses.Where(w => w.CompanyId == request.CompanyId).ToListAsync(ct);
        var routed = BakeryWarehouseRouting.Resolve(warehouses);
        // The routing result wins when it names a warehouse. Otherwise the first warehouse of the
        // matching kind is used, and First throws if there is none.
        var rawWh = routed.RawWarehouseId ?? warehouses.First(w => w.WarehouseKind == "Raw").Id;
        var finWh = routed.FinishedWarehouseId ?? warehouses.First(w => w.WarehouseKind == "Finished").Id;
        // The showroom has no fallback. When it is null, the showroom transfers below are skipped.
        var showWh = routed.ShowroomWarehouseId;

        var products = await db.Products.Where(p => p.CompanyId == request.CompanyId).ToListAsync(ct);
        var bread = products.First(p => p.Code == "BK-BREAD");
        var bun = products.First(p => p.Code == "BK-FINO");
        var flour = products.First(p => p.Code == "BK-FLOUR");
        // The recipe's lines are eager-loaded with it because the recipe is later passed to
        // BakeryProductionRules.BuildMaterialPlan.
        var recipe = await db.BakeryRecipes.Include(r => r.Lines).FirstAsync(r => r.CompanyId == request.CompanyId && r.Code.StartsWith("BK-"), ct);
        // At most eight customers are read, and months rotate through them. With none, the method
        // returns a skip result before queuing any year data.
        var customers = await db.Parties.Where(p => p.CompanyId == request.CompanyId && p.IsCustomer).Take(8).ToListAsync(ct);
        if (customers.Count == 0)
            return new { skipped = true, reason = "No customers for bakery year demo." };

        // Route and vehicle may both be null. A dispatch run is written for a month only when both
        // were found.
        var route = await db.BakeryRoutes.Include(r => r.Stops).FirstOrDefaultAsync(r => r.CompanyId == request.CompanyId && r.Code.StartsWith("BK-"), ct);
        var vehicle = await db.BakeryVehicles.FirstOrDefaultAsync(v => v.CompanyId == request.CompanyId && v.Code == "VAN-01", ct);

        // First day of the current month at 08:00 UTC, moved back eleven months, so the loop
        // covers the eleven previous months plus the current one. For example, if now falls in
        // March, the first month is April of the previous year and m = 11 is this March.
        var monthStart = new DateTimeOffset(now.Year, now.Month, 1, 8, 0, 0, TimeSpan.Zero).AddMonths(-11);
        // Each counter starts at 1 and is post-incremented when a number is formatted, so the
        // returned counts are counter minus one.
        var invSeq = 1;
        var poSeq = 1;
        var soSeq = 1;
        var wSeq = 1;
        var drSeq = 1;
        var qcSeq = 1;

        for (var m = 0; m < 12; m++)
        {
            // Progress climbs by 7 per month: month 1 reports 15 and month 12 reports 92, before
            // the final 100.
            reportProgress?.Invoke(15 + m * 7, $"شهر {m + 1}/12 — مشتريات وإنتاج وطلبات...");
            var month = monthStart.AddMonths(m);
            // Shifts alternate between morning and evening. The planned quantity grows by 20 a
            // month, from 400 at m = 0 to 620 at m = 11.
            var shift = m % 2 == 0 ? "MORNING" : "EVENING";
            var qty = 400 + m * 20;

            // Each month receives 200 units of flour into the raw warehouse, with a batch code of
            // the form F-yyyyMM under the prefix and an expiry six months after the month start.
            db.StockLedger.Add(new StockLedgerEntry
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                ProductId = flour.Id,
                WarehouseId = rawWh,
                Quantity = 200m,
                BatchCode = $"{DocPrefix}F-{month:yyyyMM}",
                ExpiryDate = month.AddMonths(6),
                Reason = "Purchase",
                OccurredAt = month,
            });

            // Months 0 to 10 produce completed orders whose actual quantity equals the plan and
            // which finish four hours after the order date. The last month (m = 11) stays
            // InProduction with actual quantity 0 and no completion time.
            var po = new BakeryProductionOrder
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Number = $"{DocPrefix}PO-{poSeq++:D4}",
                OrderDate = month.AddDays(2),
                FinishedProductId = bread.Id,
                RecipeId = recipe.Id,
                PlannedQuantity = qty,
                SourceWarehouseId = rawWh,
                TargetWarehouseId = finWh,
                ShiftCode = shift,
                State = m < 11 ? "Completed" : "InProduction",
                CompletedAt = m < 11 ? month.AddDays(2).AddHours(4) : null,
                ActualQuantity = m < 11 ? qty : 0,
                CreatedAt = month,
            };
            // The material plan is scaled to the planned quantity. Each line then receives this
            // order's id so it links back to the order.
            po.MaterialLines = BakeryProductionRules.BuildMaterialPlan(recipe, qty).ToList();
            foreach (var line in po.MaterialLines)
                line.ProductionOrderId = po.Id;
            db.BakeryProductionOrders.Add(po);

            // One bread batch per month, B-yyyyMM under the prefix. It is shared by the production
            // receipt, showroom transfers, sales issue and dispatch line of that month.
            var batch = $"{DocPrefix}B-{month:yyyyMM}";
            // Finished stock is received only for completed orders, so the last month gets no
            // production receipt.
            if (m < 11)
            {
                db.StockLedger.Add(BakeryFefoRules.Receipt(
                    request.TenantId,
                    request.CompanyId,
                    request.BranchId,
                    bread.Id,
                    finWh,
                    po.ActualQuantity,
                    batch,
                    month.AddDays(2),
                    month.AddDays(2 + (bread.ShelfLifeDays ?? 2)),
                    "Production",
                    po.Id,
                    month.AddDays(2)));
            }

            // Runs in months 0, 3, 6 and 9 when a showroom exists. It writes a pair of entries, 30
            // buns out of the finished warehouse and 30 into the showroom, dated the same day, so
            // their quantities net to zero.
            if (showWh.HasValue && m % 3 == 0)
            {
                db.StockLedger.Add(new StockLedgerEntry
                {
                    Id = Guid.NewGuid(),
                    TenantId = request.TenantId,
                    CompanyId = request.CompanyId,
                    BranchId = request.BranchId,
                    ProductId = bun.Id,
                    WarehouseId = finWh,
                    Quantity = -30,
                    BatchCode = batch,
                    Reason = "ShowroomTransfer",
                    OccurredAt = month.AddDays(4),
                });
                db.StockLedger.Add(new StockLedgerEntry
                {
                    Id = Guid.NewGuid(),
                    TenantId = request.TenantId,
                    CompanyId = request.CompanyId,
                    BranchId = request.BranchId,
                    ProductId = bun.Id,
                    WarehouseId = showWh.Value,
                    Quantity = 30,
                    BatchCode = batch,
                    Reason = "ShowroomTransfer",
                    OccurredAt = month.AddDays(4),
                });
            }

            // Customers rotate by month. With three customers, for example, m = 4 picks the
            // customer at index 1.
            var customer = customers[m % customers.Count];
            var orderId = Guid.NewGuid();
            // Sales orders from months 10 and 11 stay Approved, and earlier ones are Closed. The
            // currency falls back to EGP when the request gives none.
            var order = new CommercialOrder
            {
                Id = orderId,
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Number = $"{DocPrefix}SO-{soSeq++:D4}",
                Direction = "Sales",
                State = m >= 10 ? "Approved" : "Closed",
                PartyId = customer.Id,
                WarehouseId = finWh,
                Currency = request.CurrencyCode ?? "EGP",
                OrderDate = month.AddDays(3),
                DeliveryDate = month.AddDays(5),
                CreatedAt = month,
                UpdatedAt = month,
                Lines = new List<CommercialOrderLine>
                {
                    new()
                    {
                        // Bread quantity is 80 + 5m and bun quantity is 40 + 3m, both at 14% tax.
                        // At m = 2 that gives 90 bread and 46 buns.
                        Id = Guid.NewGuid(),
                        OrderId = orderId,
                        LineNo = 1,
                        ProductId = bread.Id,
                        Description = bread.LocalName ?? bread.Name,
                        Quantity = 80 + m * 5,
                        UnitPrice = bread.SalePrice,
                        TaxRate = 0.14m,
                    },
                    new()
                    {
                        Id = Guid.NewGuid(),
                        OrderId = orderId,
                        LineNo = 2,
                        ProductId = bun.Id,
                        Description = bun.LocalName ?? bun.Name,
                        Quantity = 40 + m * 3,
                        UnitPrice = bun.SalePrice,
                        TaxRate = 0.14m,
                    },
                },
            };
            // Order totals are left to OrderCalculator. The invoice below instead sums its totals
            // in place.
            LanreRen.Core.Commercial.OrderCalculator.Recalculate(order);
            db.Orders.Add(order);

            // Waste cycles through 2, 3, 4 and 5 units via m % 4 and is valued at the bread's
            // standard cost. At m = 3 that is 5 units times the standard cost.
            db.BakeryWasteEntries.Add(new BakeryWasteEntry
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Number = $"{DocPrefix}W-{wSeq++:D4}",
                OccurredAt = month.AddDays(2).AddHours(6),
                WasteKind = "Production",
                ProductId = bread.Id,
                Quantity = 2 + (m % 4),
                Value = (2 + (m % 4)) * bread.StandardCost,
                Reason = "Trim / oven loss",
                ProductionOrderId = po.Id,
                ShiftCode = shift,
                CreatedAt = month,
            });

            // Months 0, 5 and 10 (m % 5 == 0) record a failed check with a note. All other months
            // pass.
            db.BakeryQualityChecks.Add(new BakeryQualityCheck
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Number = $"{DocPrefix}QC-{qcSeq++:D4}",
                CheckedAt = month.AddDays(2).AddHours(5),
                Stage = "Finished",
                ProductId = bread.Id,
                ProductionOrderId = po.Id,
                WeightGrams = 85m,
                Result = m % 5 == 0 ? "Fail" : "Pass",
                Notes = m % 5 == 0 ? "Under weight sample" : null,
                CreatedAt = month,
            });

            if (route is not null && vehicle is not null)
            {
                // m = 11 is Dispatched, m = 9 and 10 are Loading, and earlier months are Settled.
                // Only Settled runs split the loaded value into 95% delivered and 5% returned. For
                // example, at m = 0 the planned quantity is 60, so 57 are delivered and 3
                // returned.
                var runState = m >= 11 ? "Dispatched" : m >= 9 ? "Loading" : "Settled";
                var dispatchId = Guid.NewGuid();
                var lineId = Guid.NewGuid();
                var planned = 60m + m * 2;
                var dRun = new BakeryDispatchRun
                {
                    Id = dispatchId,
                    TenantId = request.TenantId,
                    CompanyId = request.CompanyId,
                    BranchId = request.BranchId,
                    Number = $"{DocPrefix}DR-{drSeq++:D4}",
                    DispatchDate = month.AddDays(5),
                    DeliverySlot = m % 2 == 0 ? "Morning" : "Evening",
                    RouteId = route.Id,
                    VehicleId = vehicle.Id,
                    State = runState,
                    LoadedValue = planned * bread.SalePrice,
                    DeliveredValue = runState == "Settled" ? planned * bread.SalePrice * 0.95m : 0m,
                    ReturnedValue = runState == "Settled" ? planned * bread.SalePrice * 0.05m : 0m,
                    LoadVerifiedAt = runState is "Dispatched" or "Settled" ? month.AddDays(5).AddHours(1) : null,
                    DispatchedAt = runState == "Dispatched" ? month.AddDays(5).AddHours(2) : runState == "Settled" ? month.AddDays(5).AddHours(2) : null,
                    CreatedAt = month,
                    Lines = new List<BakeryDispatchLine>
                    {
                        new BakeryDispatchLine
                        {
                            // Quantities and times are verified only for Dispatched or Settled
                            // runs. Loading runs keep 0 and null.
                            Id = lineId,
                            DispatchRunId = dispatchId,
                            OrderId = orderId,
                            PartyId = customer.Id,
                            ProductId = bread.Id,
                            OrderedQuantity = planned,
                            LoadedQuantity = planned,
                            DeliveredQuantity = runState == "Settled" ? planned * 0.95m : 0m,
                            ReturnedQuantity = runState == "Settled" ? planned * 0.05m : 0m,
                            BatchCode = batch,
                            VerifiedQuantity = runState is "Dispatched" or "Settled" ? planned : 0m,
                            VerifiedAt = runState is "Dispatched" or "Settled" ? month.AddDays(5).AddHours(1) : null,
                        },
                    },
                };
                db.BakeryDispatchRuns.Add(dRun);
            }

            // Every month gets a Posted invoice with fixed quantities of 120 bread and 80 buns,
            // independent of the sales order's quantities. It is due 14 days after the invoice
            // date.
            var invoice = new CommercialInvoice
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Number = $"{DocPrefix}INV-{invSeq++:D5}",
                Direction = "Sales",
                State = "Posted",
                PartyId = customer.Id,
                SourceOrderId = orderId,
                WarehouseId = finWh,
                InvoiceDate = month.AddDays(6),
                DueDate = month.AddDays(20),
                Currency = request.CurrencyCode ?? "EGP",
                CreatedAt = month,
                UpdatedAt = month,
                Lines = new List<CommercialInvoiceLine>
                {
                    new()
                    {
                        // Line and tax amounts are set here directly. For example, a sale price of
                        // 2.00 gives 240 for the line and 33.6 in tax.
                        Id = Guid.NewGuid(),
                        LineNo = 1,
                        ProductId = bread.Id,
                        Quantity = 120,
                        UnitPrice = bread.SalePrice,
                        TaxRate = 0.14m,
                        LineAmount = 120 * bread.SalePrice,
                        TaxAmount = 120 * bread.SalePrice * 0.14m,
                    },
                    new()
                    {
                        Id = Guid.NewGuid(),
                        LineNo = 2,
                        ProductId = bun.Id,
                        Quantity = 80,
                        UnitPrice = bun.SalePrice,
                        TaxRate = 0.14m,
                        LineAmount = 80 * bun.SalePrice,
                        TaxAmount = 80 * bun.SalePrice * 0.14m,
                    },
                },
            };
            // Header totals are summed from the lines just built: subtotal plus tax gives the
            // total.
            invoice.Subtotal = invoice.Lines.Sum(l => l.LineAmount);
            invoice.TaxAmount = invoice.Lines.Sum(l => l.TaxAmount);
            invoice.Total = invoice.Subtotal + invoice.TaxAmount;
            db.Invoices.Add(invoice);

            // Issues the invoiced 120 loaves from the finished warehouse on the invoice date. The
            // entry links to the invoice through SourceId and carries the month's bread batch.
            db.StockLedger.Add(new StockLedgerEntry
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                ProductId = bread.Id,
                WarehouseId = finWh,
                Quantity = -120,
                BatchCode = batch,
                Reason = "Sales",
                SourceId = invoice.Id,
                OccurredAt = invoice.InvoiceDate,
            });
        }

        // A single save covers all twelve months. An exception inside the loop leaves every queued
        // row unsaved.
        await db.SaveChangesAsync(ct);
        // Tagging runs after the save, once the seeded rows are persisted.
        await OperatingActivitySeedScope.EnsureCompanyTaggedAsync(db, request, ct);
        reportProgress?.Invoke(100, "اكتملت بيانات سنة المخبز التشغيلية.");

        // Six documents are counted per month, giving 12 each. The exception is dispatchDocs,
        // which is 0 when the route or vehicle was missing.
        return new
        {
            months = 12,
            salesOrders = soSeq - 1,
            invoices = invSeq - 1,
            productionOrders = poSeq - 1,
            dispatchDocs = drSeq - 1,
            wasteDocs = wSeq - 1,
            qualityChecks = qcSeq - 1,
            docPrefix = DocPrefix,
        };
    }

    /// <summary>
    /// Deletes this company's prefixed invoices, orders, dispatch runs, production orders, waste
    /// entries and quality checks. Stock ledger rows are matched by batch code instead, and entries
    /// with no batch code are excluded. The deletions are saved before the method returns.
    /// </summary>
    static async Task ClearAsync(LanreRenDbContext db, Guid companyId, CancellationToken ct)
    {
        var invoices = await db.Invoices.Where(i => i.CompanyId == companyId && i.Number.StartsWith(DocPrefix)).ToListAsync(ct);
        db.Invoices.RemoveRange(invoices);
        var orders = await db.Orders.Where(o => o.CompanyId == companyId && o.Number.StartsWith(DocPrefix)).ToListAsync(ct);
        db.Orders.RemoveRange(orders);
        var dispatches = await db.BakeryDispatchRuns.Where(r => r.CompanyId == companyId && r.Number.StartsWith(DocPrefix)).ToListAsync(ct);
        db.BakeryDispatchRuns.RemoveRange(dispatches);
        var productions = await db.BakeryProductionOrders.Where(o => o.CompanyId == companyId && o.Number.StartsWith(DocPrefix)).ToListAsync(ct);
        db.BakeryProductionOrders.RemoveRange(productions);
        var waste = await db.BakeryWasteEntries.Where(w => w.CompanyId == companyId && w.Number.StartsWith(DocPrefix)).ToListAsync(ct);
        db.BakeryWasteEntries.RemoveRange(waste);
        var qc = await db.BakeryQualityChecks.Where(q => q.CompanyId == companyId && q.Number.StartsWith(DocPrefix)).ToListAsync(ct);
        db.BakeryQualityChecks.RemoveRange(qc);
        var stock = await db.StockLedger.Where(s => s.CompanyId == companyId && s.BatchCode != null && s.BatchCode.StartsWith(DocPrefix)).ToListAsync(ct);
        db.StockLedger.RemoveRange(stock);
        await db.SaveChangesAsync(ct);
    }
}
