/*
 * Builds previews for bakery wizards from lists passed in by the caller, without writing anything:
 * a production material plan with an optional stock check against one warehouse, the customers and
 * open sales orders on a delivery route, and a stock count comparing ledger balances with counted
 * quantities. EnrichStockCheck and FormatStockShortageMessage turn the raw production stock check
 * into labelled lines and a shortage message. A stock count preview is passed to
 * BuildStockCountAdjustments, which turns its variances into one adjustment entry.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Commercial;
using LanreRen.Core.Crm;
using LanreRen.Core.Inventory;

namespace LanreRen.Core.Bakery;

/// <summary>Orchestration helpers for Bakery ERP wizards (preview without double-writes).</summary>
public static class BakeryWizards
{
    /// <summary>
    /// StockCheck stays empty when PreviewProduction gets no source warehouse.
    /// </summary>
    public sealed record ProductionPreview(
        BakeryRecipe Recipe,
        decimal PlannedQuantity,
        IReadOnlyList<BakeryProductionMaterialLine> MaterialPlan,
        IReadOnlyList<(Guid ProductId, decimal Required, decimal OnHand, bool Ok)> StockCheck);

    public sealed record DeliveryPreview(
        BakeryRoute Route,
        IReadOnlyList<Party> Customers,
        IReadOnlyList<CommercialOrder> OpenOrders);

    public sealed record StockCountLine(
        Guid ProductId,
        string Code,
        string Name,
        decimal SystemQty,
        decimal CountedQty,
        decimal Variance);

    public sealed record StockCountPreview(
        Guid WarehouseId,
        IReadOnlyList<StockCountLine> Lines);

    /// <summary>Aggregate stock check lines for API responses (shortage grouped by product).</summary>
    public sealed record ProductionStockCheckLine(
        Guid ProductId,
        string ProductCode,
        string ProductName,
        decimal Required,
        decimal OnHand,
        decimal Shortage,
        bool Ok);

    /// <summary>
    /// A product missing from the dictionary gives null code and name. Shortage is clamped at zero:
    /// required 5 with 3 on hand gives 2, and with 8 on hand gives 0.
    /// </summary>
    public static IReadOnlyList<ProductionStockCheckLine> EnrichStockCheck(
        IReadOnlyList<(Guid ProductId, decimal Required, decimal OnHand, bool Ok)> checks,
        IReadOnlyDictionary<Guid, Product> products) =>
        checks.Select(c =>
        {
            products.TryGetValue(c.ProductId, out var p);
            var shortage = Math.Max(0m, c.Required - c.OnHand);
            return new ProductionStockCheckLine(
                c.ProductId, p?.Code, p?.LocalName ?? p?.Name, c.Required, c.OnHand, shortage, c.Ok);
        }).ToList();

    /// <summary>Human-readable message listing product-level shortages (for API / UI).</summary>
    public static string FormatStockShortageMessage(
        IReadOnlyList<ProductionStockCheckLine> lines,
        string locale = "ar")
    {
        // When no line is short, the result is an empty string rather than a header with no items.
        var shortages = lines.Where(l => !l.Ok).ToList();
        if (shortages.Count == 0)
            return string.Empty;

        var parts = shortages.Select(l =>
        {
            // The label falls back from code and name to name alone, then to the product id.
            var label = !string.IsNullOrWhiteSpace(l.ProductCode)
                ? $"{l.ProductCode} — {l.ProductName}"
                : (l.ProductName ?? l.ProductId.ToString());
            // Any locale starting with "en", such as "en-US", gets English text. All others,
            // including the default "ar", get Arabic.
            return locale.StartsWith("en", StringComparison.OrdinalIgnoreCase)
                ? $"{label}: need {l.Required:0.###}, have {l.OnHand:0.###}, short {l.Shortage:0.###}"
                : $"{label}: مطلوب {l.Required:0.###} / متوفر {l.OnHand:0.###} / نقص {l.Shortage:0.###}";
        });

        return locale.StartsWith("en", StringComparison.OrdinalIgnoreCase)
            ? "Insufficient raw materials: " + string.Join("; ", parts)
            : "نقص مواد خام للإنتاج: " + string.Join(" ؛ ", parts);
    }

    public static Result<ProductionPreview> PreviewProduction(
        BakeryRecipe recipe,
        decimal plannedQuantity,
        IReadOnlyList<StockLedgerEntry> ledger,
        Guid? sourceWarehouseId,
        DateTimeOffset asOn)
    {
        // The comparison is exact and case-sensitive, so only the state string "Approved" passes.
        if (recipe.State != "Approved")
            return Result.Fail<ProductionPreview>("VALIDATION", "Recipe must be approved.");
        if (plannedQuantity <= 0)
            return Result.Fail<ProductionPreview>("VALIDATION", "Planned quantity must be positive.");

        var plan = BakeryProductionRules.BuildMaterialPlan(recipe, plannedQuantity);
        var stockCheck = new List<(Guid, decimal, decimal, bool)>();

        if (sourceWarehouseId is not null)
        {
            // Balances are taken as of asOn and limited to the source warehouse.
            var balances = StockEntryRules.BalanceByProductAsOn(ledger, asOn, sourceWarehouseId);
            foreach (var line in plan)
            {
                // A product with no ledger balance counts as zero on hand.
                balances.TryGetValue(line.ProductId, out var onHand);
                // The 0.0001 tolerance absorbs rounding: 9.99995 on hand covers a planned 10.
                var ok = onHand + 0.0001m >= line.PlannedQuantity;
                stockCheck.Add((line.ProductId, line.PlannedQuantity, onHand, ok));
            }
        }

        return Result.Ok(new ProductionPreview(recipe, plannedQuantity, plan, stockCheck));
    }

    public static Result<DeliveryPreview> PreviewDelivery(
        BakeryRoute route,
        IReadOnlyList<Party> parties,
        IReadOnlyList<CommercialOrder> orders,
        DateTimeOffset dispatchDate)
    {
        if (route.Stops.Count == 0)
            return Result.Fail<DeliveryPreview>("VALIDATION", "Route has no stops.");

        // The set removes duplicates when one party has several stops.
        var customerIds = route.Stops.Select(s => s.PartyId).ToHashSet();
        var customers = parties.Where(p => customerIds.Contains(p.Id)).OrderBy(p => p.Name).ToArray();
        // Orders have no lower date bound, so older open orders stay included. The upper bound is
        // the day after dispatch: dispatching on the 5th includes orders dated the 6th but not the
        // 7th.
        var openOrders = orders
            .Where(o => o.Direction == "Sales"
                        && o.State is not "Cancelled" and not "Closed"
                        && customerIds.Contains(o.PartyId)
                        && o.OrderDate.Date <= dispatchDate.Date.AddDays(1))
            .OrderBy(o => o.OrderDate)
            .ToArray();

        return Result.Ok(new DeliveryPreview(route, customers, openOrders));
    }

    public static StockCountPreview PreviewStockCount(
        Guid warehouseId,
        IReadOnlyList<Product> products,
        IReadOnlyList<StockLedgerEntry> ledger,
        DateTimeOffset asOn,
        IReadOnlyDictionary<Guid, decimal>? counted = null)
    {
        var balances = StockEntryRules.BalanceByProductAsOn(ledger, asOn, warehouseId);
        // Only products of type "Stock" are listed, ordered by code.
        var lines = products
            .Where(p => p.Type == "Stock")
            .OrderBy(p => p.Code)
            .Select(p =>
            {
                balances.TryGetValue(p.Id, out var system);
                // A product that was not counted takes its system quantity, so its variance is
                // zero.
                var countedQty = counted is not null && counted.TryGetValue(p.Id, out var c) ? c : system;
                // Variance is counted minus system: system 12 and counted 10 gives -2.
                return new StockCountLine(p.Id, p.Code, p.Name, system, countedQty, countedQty - system);
            })
            .ToArray();

        return new StockCountPreview(warehouseId, lines);
    }

    public static StockEntry BuildStockCountAdjustments(
        Guid tenantId,
        Guid companyId,
        Guid? branchId,
        StockCountPreview preview,
        DateTimeOffset now,
        string number)
    {
        // Each call creates new ids, so building twice from one preview yields two separate
        // entries.
        return new StockEntry
        {
            Id = Guid.NewGuid(),
            TenantId = tenantId,
            CompanyId = companyId,
            BranchId = branchId,
            Number = number,
            Kind = "Adjust",
            WarehouseId = preview.WarehouseId,
            Memo = "Bakery stock count wizard",
            EntryDate = now,
            CreatedAt = now,
            Lines = preview.Lines
                .Where(l => Math.Abs(l.Variance) > 0.0001m)
                .Select(l => new StockEntryLine { Id = Guid.NewGuid(), ProductId = l.ProductId, Quantity = l.Variance })
                .ToList()
        };
    }
}
