/*
 * Patches an existing SQL Anywhere database so that the bakery, product, warehouse, stock ledger,
 * commercial order and dispatch tables carry the columns listed here. EnsureAsync is the only
 * public entry point. It first runs SchemaUpgrader.ApplyAsync in repeated passes, then calls the
 * private column helpers in a fixed order, then runs the upgrader passes again. Each helper asks
 * SchemaBootstrapper whether its table exists and skips the table if it does not. It then passes
 * each column name and SQL definition in its list to SchemaBootstrapper.EnsureColumnAsync.
 */
using LanreRen.Core.Bakery;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Persistence;

/// <summary>
/// تأكد من وجود جداول وأعمدة المخابز حتى لو أنشأ السائق (مثل SQL Anywhere) قاعدة ناقصة.
/// المصدر الوحيد للمخطط: نماذج EF + <see cref="SchemaUpgrader"/> / <see cref="SchemaBootstrapper"/>.
/// </summary>
public static class BakerySchemaBootstrap
{
    private static readonly string[] BakeryTables =
    {
        "bakery_recipes",
        "bakery_recipe_lines",
        "bakery_production_orders",
        "bakery_production_material_lines",
        "bakery_shifts",
        "bakery_waste_entries",
        "bakery_quality_checks",
        "bakery_routes",
        "bakery_route_stops",
        "bakery_vehicles",
        "bakery_dispatch_runs",
        "bakery_dispatch_lines",
        "product_unit_conversions",
    };

    /// <summary>
    /// The cancellation token goes to every upgrader pass and every table or column check.
    /// Cancelling can therefore stop the sequence between steps, after some columns have already
    /// been added.
    /// </summary>
    public static async Task EnsureAsync(LanreRenDbContext db, CancellationToken cancellationToken = default)
    {
        // On any provider other than SQL Anywhere, the method returns at once without touching the
        // database.
        if (!SqlAnywhereSession.Enabled)
        {
            return;
        }

        // تشغيل مخطط تصاعدي ثم التصحيح المباشر (SQL Anywhere يؤجل CHANGE COLUMN)
        for (var pass = 0; pass < 5; pass++)
        {
            // Passes stop at the first one whose report shows no added tables and no added
            // columns, or after five passes. The cap keeps a run that keeps reporting additions
            // from looping forever.
            var report = await SchemaUpgrader.ApplyAsync(db, cancellationToken);
            // Example: pass one adds two tables, pass two adds one column and pass three adds
            // nothing, so exactly three passes run.
            if (report.AddedTables.Count == 0 && report.AddedColumns.Count == 0)
            {
                break;
            }
        }

        // The direct column patches run after the first upgrader round, so they can see tables
        // that round created. Each helper skips a table that is still missing instead of creating
        // it.
        await EnsureCommercialOrderColumnsAsync(db, cancellationToken);
        await EnsureProductColumnsAsync(db, cancellationToken);
        await EnsureWarehouseColumnsAsync(db, cancellationToken);
        await EnsureStockLedgerColumnsAsync(db, cancellationToken);
        await EnsureRecipeColumnsAsync(db, cancellationToken);
        await EnsureProductionOrderColumnsAsync(db, cancellationToken);
        await EnsureDispatchColumnsAsync(db, cancellationToken);

        // A second upgrader round follows the direct patches, with the same five-pass cap and
        // early stop. This lets the upgrader examine the schema again once those columns are in
        // place.
        for (var pass = 0; pass < 5; pass++)
        {
            var report = await SchemaUpgrader.ApplyAsync(db, cancellationToken);
            if (report.AddedTables.Count == 0 && report.AddedColumns.Count == 0)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Adds missing columns to commercial_orders. When the table does not exist, it returns without
    /// any change, because this helper never creates tables.
    /// </summary>
    private static async Task EnsureCommercialOrderColumnsAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (!await SchemaBootstrapper.TableExistsForUpgradeAsync(db, "commercial_orders", cancellationToken))
        {
            return;
        }

        // NOT NULL columns carry a DEFAULT so that rows already in the table get a value when the
        // column is added. For example, existing orders get Direction 'Sales'.
        var columns = new (string Name, string Definition)[]
        {
            ("Direction", "varchar(16) NOT NULL DEFAULT 'Sales'"),
            ("BranchId", "char(36) NULL"),
            ("SourceRequestId", "char(36) NULL"),
            ("ConvertedDeliveryId", "char(36) NULL"),
            ("SupplierStatus", "varchar(16) NULL"),
            ("WarehouseId", "char(36) NULL"),
            ("DeliveryDate", "datetime(6) NULL"),
            ("UpdatedAt", "datetime(6) NULL"),
        };

        // There is one EnsureColumnAsync call per column, in array order. An exception from one
        // call ends the loop, so the columns after it are not added.
        foreach (var (name, definition) in columns)
        {
            await SchemaBootstrapper.EnsureColumnAsync(
                db,
                "commercial_orders",
                name,
                definition,
                cancellationToken);
        }
    }

    /// <summary>
    /// Treats bakery_recipes and bakery_recipe_lines separately. A missing recipes table skips only
    /// its own block, while a missing lines table ends the method.
    /// </summary>
    private static async Task EnsureRecipeColumnsAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (await SchemaBootstrapper.TableExistsForUpgradeAsync(db, "bakery_recipes", cancellationToken))
        {
            // When these columns are added, existing recipes get EffectiveFrom set to the current
            // time (written CURRENT TIMESTAMP in SQL Anywhere), BatchSize 1, YieldPercent 100, and
            // zero waste and process minutes.
            var recipeColumns = new (string Name, string Definition)[]
            {
                ("LocalName", "varchar(200) NULL"),
                ("FinishedProductId", "char(36) NOT NULL DEFAULT '00000000-0000-0000-0000-000000000000'"),
                ("Version", "varchar(16) NOT NULL DEFAULT '1.0'"),
                ("EffectiveFrom", "datetime(6) NOT NULL DEFAULT CURRENT TIMESTAMP"),
                ("BatchSize", "decimal(18,4) NOT NULL DEFAULT 1"),
                ("YieldPercent", "decimal(18,4) NOT NULL DEFAULT 100"),
                ("ExpectedWastePercent", "decimal(18,4) NOT NULL DEFAULT 0"),
                ("ProcessMinutes", "int NOT NULL DEFAULT 0"),
                ("Notes", "varchar(500) NULL"),
                ("UpdatedAt", "datetime(6) NULL"),
            };

            foreach (var (name, definition) in recipeColumns)
            {
                await SchemaBootstrapper.EnsureColumnAsync(
                    db,
                    "bakery_recipes",
                    name,
                    definition,
                    cancellationToken);
            }
        }

        if (!await SchemaBootstrapper.TableExistsForUpgradeAsync(db, "bakery_recipe_lines", cancellationToken))
        {
            return;
        }

        // When these columns are added, existing recipe lines get ExpectedLossPercent 0 and
        // IsOptional 0, and SubstituteGroup stays NULL.
        var lineColumns = new (string Name, string Definition)[]
        {
            ("ExpectedLossPercent", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("IsOptional", "tinyint(1) NOT NULL DEFAULT 0"),
            ("SubstituteGroup", "varchar(40) NULL"),
        };

        foreach (var (name, definition) in lineColumns)
        {
            await SchemaBootstrapper.EnsureColumnAsync(
                db,
                "bakery_recipe_lines",
                name,
                definition,
                cancellationToken);
        }
    }

    /// <summary>
    /// Returns without change when the products table is missing, like the other helpers.
    /// </summary>
    private static async Task EnsureProductColumnsAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (!await SchemaBootstrapper.TableExistsForUpgradeAsync(db, "products", cancellationToken))
        {
            return;
        }

        // StandardCost, ReorderPoint, WholesalePrice and MinPrice are NOT NULL with a default of
        // 0; every other column in this list is nullable.
        var columns = new (string Name, string Definition)[]
        {
            ("ProductKind", "varchar(32) NULL"),
            ("ShelfLifeDays", "int NULL"),
            ("StandardCost", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("ReorderPoint", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("WeightGrams", "decimal(18,4) NULL"),
            ("WholesalePrice", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("MinPrice", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("SubCategory", "varchar(80) NULL"),
            ("PurchaseUnit", "varchar(16) NULL"),
            ("ProductionUnit", "varchar(16) NULL"),
            ("SalesUnit", "varchar(16) NULL"),
        };

        foreach (var (name, definition) in columns)
        {
            await SchemaBootstrapper.EnsureColumnAsync(
                db,
                "products",
                name,
                definition,
                cancellationToken);
        }
    }

    /// <summary>
    /// Both warehouse columns are nullable, so adding them needs no default, and existing
    /// warehouses get NULL.
    /// </summary>
    private static async Task EnsureWarehouseColumnsAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (!await SchemaBootstrapper.TableExistsForUpgradeAsync(db, "warehouses", cancellationToken))
        {
            return;
        }

        await SchemaBootstrapper.EnsureColumnAsync(
            db,
            "warehouses",
            "WarehouseKind",
            "varchar(16) NULL",
            cancellationToken);
        await SchemaBootstrapper.EnsureColumnAsync(
            db,
            "warehouses",
            "LinkedVehicleId",
            "char(36) NULL",
            cancellationToken);
    }

    /// <summary>
    /// All three stock_ledger columns are nullable, so existing ledger rows keep their data and
    /// read NULL for batch and dates.
    /// </summary>
    private static async Task EnsureStockLedgerColumnsAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (!await SchemaBootstrapper.TableExistsForUpgradeAsync(db, "stock_ledger", cancellationToken))
        {
            return;
        }

        await SchemaBootstrapper.EnsureColumnAsync(
            db, "stock_ledger", "BatchCode", "varchar(64) NULL", cancellationToken);
        await SchemaBootstrapper.EnsureColumnAsync(
            db, "stock_ledger", "ProductionDate", "datetime(6) NULL", cancellationToken);
        await SchemaBootstrapper.EnsureColumnAsync(
            db, "stock_ledger", "ExpiryDate", "datetime(6) NULL", cancellationToken);
    }

    /// <summary>
    /// Applies to bakery_production_orders only if the table already exists.
    /// </summary>
    private static async Task EnsureProductionOrderColumnsAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (!await SchemaBootstrapper.TableExistsForUpgradeAsync(db, "bakery_production_orders", cancellationToken))
        {
            return;
        }

        // The two waste quantities default to 0 and DemandSource defaults to 'Stock'; every other
        // column here is nullable.
        var columns = new (string Name, string Definition)[]
        {
            ("ExpectedWasteQuantity", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("ActualWasteQuantity", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("SourceWarehouseId", "char(36) NULL"),
            ("TargetWarehouseId", "char(36) NULL"),
            ("ShiftCode", "varchar(40) NULL"),
            ("SupervisorEmployeeId", "char(36) NULL"),
            ("StartedAt", "datetime(6) NULL"),
            ("CompletedAt", "datetime(6) NULL"),
            ("Memo", "varchar(500) NULL"),
            ("DemandSource", "varchar(24) NOT NULL DEFAULT 'Stock'"),
            ("PartyId", "char(36) NULL"),
            ("SourceOrderId", "char(36) NULL"),
        };

        foreach (var (name, definition) in columns)
        {
            await SchemaBootstrapper.EnsureColumnAsync(
                db,
                "bakery_production_orders",
                name,
                definition,
                cancellationToken);
        }
    }

    /// <summary>
    /// As in the recipe helper, only the runs block is skipped when bakery_dispatch_runs is
    /// missing, while a missing bakery_dispatch_lines ends the method.
    /// </summary>
    private static async Task EnsureDispatchColumnsAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (await SchemaBootstrapper.TableExistsForUpgradeAsync(db, "bakery_dispatch_runs", cancellationToken))
        {
            // The four value columns are NOT NULL with a default of 0; the two timestamps and the
            // employee id are nullable.
            await SchemaBootstrapper.EnsureColumnAsync(
                db, "bakery_dispatch_runs", "LoadVerifiedAt", "datetime(6) NULL", cancellationToken);
            await SchemaBootstrapper.EnsureColumnAsync(
                db, "bakery_dispatch_runs", "LoadVerifiedByEmployeeId", "char(36) NULL", cancellationToken);
            await SchemaBootstrapper.EnsureColumnAsync(
                db, "bakery_dispatch_runs", "DispatchedAt", "datetime(6) NULL", cancellationToken);
            await SchemaBootstrapper.EnsureColumnAsync(
                db, "bakery_dispatch_runs", "LoadedValue", "decimal(18,4) NOT NULL DEFAULT 0", cancellationToken);
            await SchemaBootstrapper.EnsureColumnAsync(
                db, "bakery_dispatch_runs", "DeliveredValue", "decimal(18,4) NOT NULL DEFAULT 0", cancellationToken);
            await SchemaBootstrapper.EnsureColumnAsync(
                db, "bakery_dispatch_runs", "ReturnedValue", "decimal(18,4) NOT NULL DEFAULT 0", cancellationToken);
            await SchemaBootstrapper.EnsureColumnAsync(
                db, "bakery_dispatch_runs", "CashCollected", "decimal(18,4) NOT NULL DEFAULT 0", cancellationToken);
        }

        if (!await SchemaBootstrapper.TableExistsForUpgradeAsync(db, "bakery_dispatch_lines", cancellationToken))
        {
            return;
        }

        // All five quantity columns default to 0, so existing dispatch lines read as nothing
        // ordered, loaded, verified, delivered or returned.
        var lineColumns = new (string Name, string Definition)[]
        {
            ("VerifiedQuantity", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("DeliveredQuantity", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("ReturnedQuantity", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("LoadedQuantity", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("OrderedQuantity", "decimal(18,4) NOT NULL DEFAULT 0"),
        };

        foreach (var (name, definition) in lineColumns)
        {
            await SchemaBootstrapper.EnsureColumnAsync(db, "bakery_dispatch_lines", name, definition, cancellationToken);
        }
    }
}
