/*
 * Builds four dashboard views (manufacturing, orders, fleet and products) from lists the caller
 * has already loaded, and returns new dashboard records. Each builder indexes its inputs into
 * dictionaries by id or code, filters records by exact state strings, and maps what is left into
 * counts and summary rows. Stock figures come from the ledger through StockEntryRules,
 * BakeryVanStockRules and BakeryReportEngine, and material planning comes from BakeryMrpRules, all
 * measured at the caller's asOn instant. The class holds no fields, so the builders share no state
 * and can be called in any order.
 */
namespace LanreRen.Core.Bakery;

using LanreRen.Core.Commercial;
using LanreRen.Core.Crm;
using LanreRen.Core.Inventory;

/// <summary>Pure aggregates for the factory / production dashboard.</summary>
public static class BakeryDashboardEngine
{
    /// <summary>
    /// Groups open production orders into one board per shift, adds a board for orders with no
    /// shift, then attaches KPIs, the top MRP suggestions and the approved recipes.
    /// </summary>
    public static ManufacturingDashboard BuildManufacturing(
        IReadOnlyList<BakeryShift> shifts,
        IReadOnlyList<BakeryProductionOrder> productionOrders,
        IReadOnlyList<BakeryRecipe> recipes,
        IReadOnlyList<BakeryWasteEntry> wasteToday,
        IReadOnlyList<BakeryQualityCheck> qualityToday,
        IReadOnlyList<Product> products,
        IReadOnlyList<CommercialInvoice> salesHistory,
        IReadOnlyList<StockLedgerEntry> ledger,
        IReadOnlyList<Party> parties,
        IReadOnlyList<CommercialOrder> salesOrders,
        DateTimeOffset asOn)
    {
        // State matching is exact and case-sensitive, so only the literal "Closed" and "Cancelled"
        // states are dropped.
        var orders = productionOrders.Where(o => o.State != "Closed" && o.State != "Cancelled").ToList();
        // ToDictionary throws on duplicate keys, so every product id, party id and sales order id
        // passed in must be unique.
        var catalog = products.ToDictionary(p => p.Id);
        // Both lookups return null for a product id missing from the catalog. The name prefers
        // LocalName when it is set.
        string? ProductCode(Guid id) => catalog.TryGetValue(id, out var p) ? p.Code : null;
        string? ProductName(Guid id) => catalog.TryGetValue(id, out var p) ? (p.LocalName ?? p.Name) : null;
        var partyLookup = parties.ToDictionary(p => p.Id, p => p.Name);
        var orderLookup = salesOrders.ToDictionary(o => o.Id, o => o.Number);
        // Customer name and source order number stay null when the order has no id or the id is
        // not in the lookups, and BakeryProductionDemand.Label receives them in that form.
        ProductionLineOrder MapOrder(BakeryProductionOrder o)
        {
            string? customer = o.PartyId is { } pid && partyLookup.TryGetValue(pid, out var pn) ? pn : null;
            string? so = o.SourceOrderId is { } soId && orderLookup.TryGetValue(soId, out var sn) ? sn : null;
            return new ProductionLineOrder(
                o.Id,
                o.Number,
                o.State,
                ProductCode(o.FinishedProductId),
                ProductName(o.FinishedProductId),
                o.PlannedQuantity,
                o.ActualQuantity,
                o.OrderDate,
                o.DemandSource,
                BakeryProductionDemand.Label(o.DemandSource, customer, so));
        }

        // The case-insensitive comparer makes codes that differ only in case collide, which throws
        // here.
        var shiftByCode = shifts.ToDictionary(s => s.Code, StringComparer.OrdinalIgnoreCase);
        // The union keeps shifts that have no orders, which get zero counts, and codes that appear
        // only on orders. With shifts "AM" and "PM" and orders on "am" and "NIGHT", Distinct keeps
        // the first spelling and yields AM, PM, NIGHT.
        var shiftCodes = shifts.Select(s => s.Code)
            .Concat(orders.Select(o => o.ShiftCode).Where(c => !string.IsNullOrWhiteSpace(c)).Select(c => c!))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        var lines = new List<ProductionLineBoard>();
        foreach (var code in shiftCodes)
        {
            // sh is null for codes known only from orders. The board then uses the code as its
            // name and leaves the start and end times null.
            shiftByCode.TryGetValue(code, out var sh);
            // The active count includes only Released and InProduction orders. The planned and
            // actual sums cover every open state on the shift.
            var forShift = orders.Where(o => string.Equals(o.ShiftCode, code, StringComparison.OrdinalIgnoreCase)).ToList();
            lines.Add(new ProductionLineBoard(
                code,
                sh?.Name ?? code,
                sh?.StartTime.ToString("HH:mm"),
                sh?.EndTime.ToString("HH:mm"),
                forShift.Count(o => o.State is "Released" or "InProduction"),
                forShift.Sum(o => o.PlannedQuantity),
                forShift.Sum(o => o.ActualQuantity),
                forShift.OrderByDescending(o => o.OrderDate).Select(MapOrder).ToList()));
        }

        // Orders with a null or blank shift code go on a separate UNASSIGNED board, which is added
        // only when at least one such order exists.
        var unassigned = orders.Where(o => string.IsNullOrWhiteSpace(o.ShiftCode)).ToList();
        if (unassigned.Count > 0)
        {
            lines.Add(new ProductionLineBoard(
                "UNASSIGNED",
                "—",
                null,
                null,
                unassigned.Count(o => o.State is "Released" or "InProduction"),
                unassigned.Sum(o => o.PlannedQuantity),
                unassigned.Sum(o => o.ActualQuantity),
                unassigned.OrderByDescending(o => o.OrderDate).Select(MapOrder).ToList()));
        }

        // Shortages and planned output use a 30-day horizon over a 7-day sales lookback, counted
        // from asOn.
        var mrp = BakeryMrpRules.Build(salesHistory, recipes, products, ledger, lookbackDays: 7, horizonDays: 30, asOn);

        // Quality failures count every result that is not "Pass" under a case-insensitive
        // comparison, so a null result also counts as a failure.
        var kpis = new ManufacturingKpis(
            orders.Count,
            orders.Sum(o => o.PlannedQuantity),
            orders.Sum(o => o.ActualQuantity),
            wasteToday.Count,
            qualityToday.Count(q => !string.Equals(q.Result, "Pass", StringComparison.OrdinalIgnoreCase)),
            recipes.Count(r => r.State == "Approved"));

        // The plan shows the five largest production suggestions, and the shortage list shows up
        // to eight materials with a positive net shortage, largest first.
        var topPlan = mrp.FinishedGoods.OrderByDescending(f => f.SuggestedProduction).Take(5).ToList();
        var topShort = mrp.Materials.Where(m => m.NetShortage > 0).OrderByDescending(m => m.NetShortage).Take(8).ToList();
        var approvedRecipes = recipes.Where(r => r.State == "Approved").OrderBy(r => r.Code).Take(20).ToList();

        // Boards are sorted by code with the default string comparer, so UNASSIGNED sorts
        // alphabetically among the real shifts rather than last.
        return new ManufacturingDashboard(
            kpis,
            lines.OrderBy(l => l.ShiftCode).ToList(),
            topPlan,
            topShort,
            approvedRecipes);
    }

    /// <summary>
    /// Summarises non-cancelled sales orders into KPIs, a count per state and a board of the newest
    /// orders with their lines.
    /// </summary>
    public static OrdersDashboard BuildOrders(
        IReadOnlyList<CommercialOrder> orders,
        IReadOnlyList<Party> parties,
        IReadOnlyList<Product> products,
        DateTimeOffset asOn)
    {
        // Newest-first order matters because the board later takes only the first 50.
        var sales = orders.Where(o => o.Direction == "Sales" && o.State != "Cancelled").OrderByDescending(o => o.OrderDate).ToList();
        var partyLookup = parties.ToDictionary(p => p.Id);
        var productLookup = products.ToDictionary(p => p.Id);
        var today = asOn.Date;

        // Open orders exclude Closed ones, and the value KPI sums Total over open orders only.
        var open = sales.Where(o => o.State != "Closed").ToList();
        // The state counts include Closed orders and use each state string exactly as stored.
        var byState = sales.GroupBy(o => o.State).ToDictionary(g => g.Key, g => g.Count());

        // The "today" count compares calendar dates and ignores the time of day. The line count
        // covers all non-cancelled sales, closed ones included.
        var kpis = new OrdersKpis(
            open.Count,
            sales.Count(o => o.State is "Confirmed" or "Approved" or "Submitted"),
            sales.Count(o => o.State == "Draft"),
            open.Sum(o => o.Total),
            sales.Count(o => o.OrderDate.Date == today),
            sales.Sum(o => o.Lines.Count));

        // An unknown party or product gives null names instead of dropping the row.
        var board = sales.Take(50).Select(o =>
        {
            partyLookup.TryGetValue(o.PartyId, out var party);
            var lines = o.Lines.Select(l =>
            {
                productLookup.TryGetValue(l.ProductId, out var p);
                return new OrderLineSummary(l.ProductId, p?.Code, p?.LocalName ?? p?.Name, l.Quantity, l.LineAmount);
            }).ToList();
            return new OrderBoardRow(o.Id, o.Number, o.State, party?.Name, o.OrderDate, o.DeliveryDate, o.Total, o.Lines.Count, lines);
        }).ToList();

        return new OrdersDashboard(kpis, byState, board);
    }

    /// <summary>
    /// Lists each vehicle with its van stock and current run, plus the 30 newest active runs and
    /// the warehouse role ids.
    /// </summary>
    public static FleetDashboard BuildFleet(
        IReadOnlyList<BakeryVehicle> vehicles,
        IReadOnlyList<BakeryDispatchRun> runs,
        IReadOnlyList<BakeryRoute> routes,
        IReadOnlyList<StockLedgerEntry> ledger,
        IReadOnlyList<Warehouse> warehouses,
        DateTimeOffset asOn)
    {
        // Sorting newest first makes the per-vehicle FirstOrDefault pick each vehicle's latest
        // active run.
        var activeRuns = runs.Where(r => r.State is not ("Cancelled" or "Settled")).OrderByDescending(r => r.DispatchDate).ToList();
        var routeLookup = routes.ToDictionary(r => r.Id);
        var roleMap = BakeryWarehouseRouting.Resolve(warehouses);
        // When a finished warehouse is configured, only that id is accepted, and the result is
        // null if it is not in the list. Otherwise the first Main or Raw warehouse is used, then
        // the first non-Van one. For example, with warehouses [Van, Main] and nothing configured,
        // Main is chosen.
        var finishedId = (roleMap.FinishedWarehouseId is { } configuredId
                ? warehouses.FirstOrDefault(w => w.Id == configuredId)
                : warehouses.FirstOrDefault(w => w.WarehouseKind is "Main" or "Raw")
                    ?? warehouses.FirstOrDefault(w => w.WarehouseKind != "Van"))?.Id;
        var vehicleRows = vehicles.Select(v =>
        {
            var run = activeRuns.FirstOrDefault(r => r.VehicleId == v.Id);
            // A vehicle with no warehouse reports zero stock lines and zero quantity.
            var stock = v.WarehouseId is { } wh ? BakeryVanStockRules.VanBalances(ledger, wh, asOn) : Array.Empty<VanStockLine>();
            return new FleetVehicleRow(
                v.Id,
                v.Code,
                v.PlateNumber,
                v.Name,
                v.CapacityKg,
                v.WarehouseId,
                stock.Count,
                stock.Sum(s => s.Quantity),
                run?.Id,
                run?.Number,
                run?.State);
        }).ToList();
        // The vehicle code is null when no vehicle matches, and the route name is null when the
        // run has no route or the route is unknown.
        var runRows = activeRuns.Take(30).Select(r => new FleetRunRow(
            r.Id,
            r.Number,
            r.State,
            r.DispatchDate,
            r.DeliverySlot,
            r.VehicleId,
            vehicles.FirstOrDefault(v => v.Id == r.VehicleId)?.Code,
            r.RouteId is { } rid && routeLookup.TryGetValue(rid, out var route) ? route.Name : null,
            r.Lines.Count,
            r.Lines.Sum(l => l.LoadedQuantity),
            r.Lines.Sum(l => l.DeliveredQuantity),
            r.Lines.Sum(l => l.ReturnedQuantity),
            r.LoadVerifiedAt is not null,
            r.LoadVerifiedAt)).ToList();
        // Both the resolved finishedId and the configured FinishedWarehouseId are returned, and
        // they differ when only the fallback found a warehouse.
        return new FleetDashboard(
            activeRuns.Count,
            activeRuns.Count(r => r.State == "Loading"),
            activeRuns.Count(r => r.State == "Dispatched"),
            finishedId,
            roleMap.RawWarehouseId,
            roleMap.FinishedWarehouseId,
            roleMap.ShowroomWarehouseId,
            vehicleRows,
            runRows);
    }

    /// <summary>
    /// Groups bakery products by kind with their on-hand stock, and lists recipes as BOMs, unit
    /// conversions, near-expiry lots and reorder candidates.
    /// </summary>
    public static ProductsDashboard BuildProducts(
        IReadOnlyList<Product> products,
        IReadOnlyList<BakeryRecipe> recipes,
        IReadOnlyList<ProductUnitConversion> conversions,
        IReadOnlyList<StockLedgerEntry> ledger,
        DateTimeOffset asOn)
    {
        // Products with no ledger balance fall back to the default value when TryGetValue misses
        // in Summarize.
        var balances = StockEntryRules.BalanceByProductAsOn(ledger, asOn);
        var catalog = products.ToDictionary(p => p.Id);
        // Only products with a non-blank ProductKind appear in the groups and reorder list.
        // Conversion and recipe rows still resolve names against the full catalog.
        var bakeryProducts = products.Where(p => !string.IsNullOrWhiteSpace(p.ProductKind)).ToList();
        // This array fixes the order of the known kind groups, and groups with no products are
        // dropped.
        var kindOrder = new[] { "FinishedProduct", "SemiFinished", "RawMaterial", "Packaging" };

        ProductSummary Summarize(Product p)
        {
            balances.TryGetValue(p.Id, out var oh);
            return new ProductSummary(p.Id, p.Code, p.Name, p.LocalName, p.UnitOfMeasure, oh, p.ReorderPoint, p.StandardCost);
        }

        var groups = kindOrder
            .Select(kind => new ProductKindGroup(
                kind,
                bakeryProducts.Count(p => string.Equals(p.ProductKind, kind, StringComparison.OrdinalIgnoreCase)),
                bakeryProducts.Where(p => string.Equals(p.ProductKind, kind, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(p => p.Code)
                    .Select(Summarize)
                    .ToList()))
            .Where(g => g.Count > 0)
            .ToList();
        // Other kinds are appended after the known ones. GroupBy here is case-sensitive, so
        // "bread" and "Bread" become separate groups.
        var other = bakeryProducts.Where(p => !kindOrder.Contains(p.ProductKind!, StringComparer.OrdinalIgnoreCase))
            .GroupBy(p => p.ProductKind!)
            .Select(g => new ProductKindGroup(
                g.Key,
                g.Count(),
                g.OrderBy(p => p.Code).Select(Summarize).ToList()))
            .ToList();
        groups.AddRange(other);

        RecipeIngredientRow IngredientRow(BakeryRecipeLine l)
        {
            catalog.TryGetValue(l.IngredientProductId, out var p);
            return new RecipeIngredientRow(l.IngredientProductId, p?.Code, p?.LocalName ?? p?.Name, l.Quantity, l.UnitOfMeasure);
        }
        // Ordering by the bool descending puts Approved recipes first, then sorts by code.
        var recipeRows = recipes
            .OrderByDescending(r => r.State == "Approved")
            .ThenBy(r => r.Code)
            .Select(r =>
            {
                catalog.TryGetValue(r.FinishedProductId, out var fg);
                var ingredients = r.Lines.Select(IngredientRow).ToList();
                return new RecipeBomRow(
                    r.Id,
                    r.Code,
                    r.Name,
                    r.LocalName,
                    r.State,
                    r.BatchSize,
                    fg?.Code,
                    fg?.LocalName ?? fg?.Name,
                    ingredients);
            }).ToList();

        var conversionRows = conversions.Select(c =>
        {
            catalog.TryGetValue(c.ProductId, out var p);
            return new UnitConversionRow(c.Id, c.ProductId, p?.Code, c.FromUnit, c.ToUnit, c.Factor);
        }).ToList();

        // `is <= 5` drops rows with no expiry and keeps already-expired ones (negative days). The
        // first 12 are taken in the order Fefo returns.
        var fefo = BakeryReportEngine.Fefo(ledger, products, asOn).Where(r => r.DaysToExpiry is <= 5).Take(12).ToList();
        // Only positive reorder points count. Sorting by on-hand minus reorder point puts the
        // deepest shortfall first, so on-hand 2 against 10 (−8) comes before 9 against 10 (−1).
        var reorder = bakeryProducts
            .Select(Summarize)
            .Where(p => p.ReorderPoint > 0 && p.OnHand <= p.ReorderPoint)
            .OrderBy(p => p.OnHand - p.ReorderPoint)
            .Take(12)
            .ToList();

        return new ProductsDashboard(groups, recipeRows, conversionRows, fefo, reorder);
    }
}
