/*
 * Brings the database schema up to the shape the rest of the code expects at startup, for both a
 * freshly created database and an already installed one. EnsureCurrentSchemaAsync is the entry
 * point. It may reset a SQLite file that lacks the parties table, lets EF Core create the model's
 * schema, runs SchemaUpgrader, and then runs a fixed sequence of additive steps that create
 * missing tables and add missing columns, mostly on MySQL only. Each step checks the catalog
 * through TableExistsAsync or AddColumnIfMissingAsync before it issues DDL, so running it again
 * against a current database issues no CREATE TABLE or ADD COLUMN. All probes share the context's
 * one DbConnection, which they open and leave open. Several steps rely on tables made by earlier
 * ones, so the call order matters.
 */
using System;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using LanreRen.Core.Tenancy;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Persistence;

/// <summary>
/// Stateless helper: every member takes the LanreRenDbContext to work on, and the only shared
/// resource is that context's connection.
/// </summary>
public static class SchemaBootstrapper
{
    /// <summary>
    /// Must run before the application reads or writes data. The steps are awaited one at a time
    /// because they all share one DbConnection, and later steps depend on tables and columns added
    /// by earlier ones. Any probe or DDL failure propagates out, so the remaining steps do not run.
    /// </summary>
    public static async Task EnsureCurrentSchemaAsync(LanreRenDbContext db, CancellationToken cancellationToken = default)
    {
        // Reset path for a local SQLite file only. If the probe finds no parties table, the file
        // is treated as not holding this schema and is deleted. EnsureCreatedAsync below would
        // otherwise see an existing database and leave it as it is. SQL Anywhere sessions never
        // take this path.
        if (db.Database.IsSqlite() && !SqlAnywhereSession.Enabled &&
            !await TableExistsAsync(db, "parties", cancellationToken))
        {
            // The probe just above opened the shared connection and left it open, so it is closed
            // first to release the file before it is deleted.
            await db.Database.GetDbConnection().CloseAsync();
            // An IOException from the delete is swallowed, so startup goes on with whatever file
            // remains and EnsureCreatedAsync decides what to do with it. Other exception types
            // still propagate.
            try
            {
                await db.Database.EnsureDeletedAsync(cancellationToken);
            }
            catch (System.IO.IOException)
            {
            }
        }

        // On a new or just-deleted database this creates every table in the EF model. On a
        // database that already has tables it creates nothing, which is why the upgrade steps that
        // follow exist.
        await db.Database.EnsureCreatedAsync(cancellationToken);
        // Runs after creation and before the MySQL-specific steps. It can reuse this class's table
        // probe through TableExistsForUpgradeAsync.
        await SchemaUpgrader.ApplyAsync(db, cancellationToken);
        // From here each step is idempotent and additive. A step that only adds columns to an
        // existing table relies on an earlier step, or on EnsureCreatedAsync, having made that
        // table.
        await EnsureSalesInvoiceColumnsAsync(db, cancellationToken);
        await EnsureInvoiceTaxChargesTableAsync(db, cancellationToken);
        await EnsurePaymentsTablesAsync(db, cancellationToken);
        await EnsureQuotesTablesAsync(db, cancellationToken);
        await EnsureOrdersTablesAsync(db, cancellationToken);
        await EnsureDeliveriesTablesAsync(db, cancellationToken);
        // Placed after the orders step because it also adds SourceRequestId to commercial_orders,
        // which that step may have just created.
        await EnsureMaterialRequestTablesAsync(db, cancellationToken);
        await EnsureBranchActivityColumnAsync(db, cancellationToken);
        // Loads Companies and Branches through EF after adding their columns. The column additions
        // must finish first, or a query for mapped properties that the table still lacks would
        // fail.
        await EnsureOrganizationColumnsAsync(db, cancellationToken);
        await EnsureProductDetailColumnsAsync(db, cancellationToken);
        await EnsurePartyDetailColumnsAsync(db, cancellationToken);
        await EnsurePartyDirectoryTablesAsync(db, cancellationToken);
        await EnsureSecuritySettingsAsync(db, cancellationToken);
        await EnsureAccountHierarchyColumnsAsync(db, cancellationToken);
        await EnsureDocumentOutputTablesAsync(db, cancellationToken);
        // Creates price_lists and payment_terms without a BranchId column. The books-isolation
        // step further down relies on running later to add it.
        await EnsureCommercialCatalogTablesAsync(db, cancellationToken);
        await EnsureI18nTablesAsync(db, cancellationToken);
        // The cost_centers, cash_books and fiscal_periods tables made here also get their BranchId
        // from the books-isolation step. cash_books also gets its OpeningBalance from the last
        // step.
        await EnsureFinanceDimensionTablesAsync(db, cancellationToken);
        // Must precede the last step, which adds the Folder column to navigation_pins.
        await EnsureNavigationPinsTableAsync(db, cancellationToken);
        await EnsureStockEntryTablesAsync(db, cancellationToken);
        await EnsureBankReconciliationTablesAsync(db, cancellationToken);
        await EnsureCrmPipelineTablesAsync(db, cancellationToken);
        // Adds BranchId or CompanyId to tables made by earlier steps or by EnsureCreatedAsync, and
        // skips any table that does not exist yet.
        await EnsureBooksIsolationColumnsAsync(db, cancellationToken);
        await EnsurePackageEntitlementsTableAsync(db, cancellationToken);
        await EnsureFileAttachmentsTableAsync(db, cancellationToken);
        await EnsureFieldPoliciesTableAsync(db, cancellationToken);
        await EnsureInvoicePaymentSchedulesTableAsync(db, cancellationToken);
        // Last step. It touches parties, products, cash_books, navigation_pins, users and
        // commercial_orders, all of which earlier steps or creation may have produced.
        await EnsureCompletionRunColumnsAsync(db, cancellationToken);
    }

    /// <summary>
    /// Adds invoice header, line and e-invoice columns one at a time, in three passes over
    /// commercial_invoices, commercial_invoice_lines and e_invoices. A column that already exists
    /// is skipped, so a partly upgraded table only receives what it still lacks.
    /// </summary>
    private static async Task EnsureSalesInvoiceColumnsAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        // AddColumnIfMissingAsync uses a MySQL-only catalog query and backquoted DDL, so other
        // providers skip this step entirely.
        if (!db.Database.IsMySql())
        {
            return;
        }

        (string Column, string Definition)[] columns =
        [
            ("InvoiceType", "varchar(32) NOT NULL DEFAULT 'Standard'"),
            ("ExchangeRate", "decimal(18,6) NOT NULL DEFAULT 1"),
            ("InvoiceDate", "datetime(6) NOT NULL DEFAULT CURRENT_TIMESTAMP(6)"),
            ("DueDate", "datetime(6) NULL"),
            ("DeliveryDate", "datetime(6) NULL"),
            ("CustomerPo", "varchar(80) NULL"),
            ("ExternalReference", "varchar(80) NULL"),
            ("PaymentTerms", "varchar(64) NULL"),
            ("PaymentMethod", "varchar(64) NULL"),
            ("SalesPerson", "longtext NULL"),
            ("SalesOffice", "longtext NULL"),
            ("PriceList", "longtext NULL"),
            ("Incoterms", "varchar(32) NULL"),
            ("BillToName", "longtext NULL"),
            ("BillToTaxId", "varchar(64) NULL"),
            ("BillToAddress", "longtext NULL"),
            ("BillToEmail", "varchar(191) NULL"),
            ("ShipToName", "longtext NULL"),
            ("ShipToAddress", "longtext NULL"),
            ("ContactName", "longtext NULL"),
            ("ContactPhone", "varchar(64) NULL"),
            ("HeaderDiscountPercent", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("DiscountAmount", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("FreightAmount", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("OtherCharges", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("Notes", "varchar(2000) NULL"),
            ("InternalNotes", "varchar(2000) NULL"),
            ("Territory", "varchar(80) NULL"),
            ("CostCenter", "varchar(64) NULL"),
            ("Project", "varchar(80) NULL"),
            ("UpdateStock", "tinyint(1) NOT NULL DEFAULT 1"),
            ("BranchId", "char(36) NULL"),
            ("PaidAmount", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("OutstandingAmount", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("RoundedTotal", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("InWords", "varchar(500) NULL"),
            ("DebitTo", "varchar(32) NULL"),
            ("PayerPartyId", "char(36) NULL"),
            ("SourceOrderId", "char(36) NULL"),
            ("SourceDeliveryId", "char(36) NULL"),
            ("SourceQuotationId", "char(36) NULL"),
        ];

        // Each entry becomes one probe plus, when the column is missing, one ALTER TABLE. For
        // example, ("DueDate", "datetime(6) NULL") gives ALTER TABLE `commercial_invoices` ADD
        // COLUMN `DueDate` datetime(6) NULL. NOT NULL entries carry a DEFAULT so that rows already
        // in the table get a value when the column is added.
        foreach (var (Column, Definition) in columns)
        {
            await AddColumnIfMissingAsync(db, "commercial_invoices", Column, Definition, cancellationToken);
        }

        (string Column, string Definition)[] lineColumns =
        [
            ("LineNo", "int NOT NULL DEFAULT 1"),
            ("Description", "varchar(240) NULL"),
            ("UnitOfMeasure", "varchar(16) NULL"),
            ("DiscountPercent", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("DiscountAmount", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("WarehouseId", "char(36) NULL"),
            ("DeliveryDate", "datetime(6) NULL"),
            ("Notes", "varchar(500) NULL"),
        ];

        // Same pattern for the invoice line table. LineNo defaults to 1, so existing lines all
        // start with the same line number after the upgrade.
        foreach (var (Column, Definition) in lineColumns)
        {
            await AddColumnIfMissingAsync(db, "commercial_invoice_lines", Column, Definition, cancellationToken);
        }

        (string Column, string Definition)[] einvColumns =
        [
            ("DocumentKind", "varchar(8) NOT NULL DEFAULT 'I'"),
            ("InternalId", "varchar(80) NULL"),
            ("SellerTaxId", "varchar(64) NULL"),
            ("SellerAddress", "longtext NULL"),
            ("SellerActivityCode", "varchar(16) NULL"),
            ("SellerBranch", "varchar(32) NULL"),
            ("BuyerTaxId", "varchar(64) NULL"),
            ("BuyerAddress", "longtext NULL"),
            ("BuyerType", "varchar(8) NOT NULL DEFAULT 'B'"),
            ("TaxType", "varchar(8) NOT NULL DEFAULT 'T1'"),
            ("Discount", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("ExtraDiscount", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("PaymentTerms", "varchar(64) NULL"),
            ("Uuid", "varchar(64) NULL"),
            ("SubmissionId", "varchar(80) NULL"),
            ("SignedAt", "datetime(6) NULL"),
            ("SubmittedAt", "datetime(6) NULL"),
        ];

        // Same pattern for the e-invoice table. The default literals in the definitions are copied
        // into the DDL exactly as written.
        foreach (var (Column, Definition) in einvColumns)
        {
            await AddColumnIfMissingAsync(db, "e_invoices", Column, Definition, cancellationToken);
        }
    }

    /// <summary>
    /// Unlike most steps, this one probes for the table on every provider. It creates the table
    /// only on MySQL, so on other providers a missing table is left for EnsureCreatedAsync to
    /// supply.
    /// </summary>
    private static async Task EnsureInvoiceTaxChargesTableAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        // EnsureCreated covers the create-path; this adds the table on an existing install.
        if (await TableExistsAsync(db, "commercial_invoice_tax_charges", cancellationToken))
        {
            return;
        }

        // The created table has a primary key only, with no index on InvoiceId.
        if (db.Database.IsMySql())
        {
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `commercial_invoice_tax_charges` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `InvoiceId` char(36) NOT NULL,\n" +
                "  `ChargeType` varchar(32) NOT NULL,\n" +
                "  `AccountCode` varchar(32) NULL,\n" +
                "  `Rate` decimal(18,4) NOT NULL,\n" +
                "  `Amount` decimal(18,4) NOT NULL,\n" +
                "  `IncludedIn` tinyint(1) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`)\n" +
                ")",
                cancellationToken);
        }
    }

    /// <summary>
    /// Creates the payment and allocation tables when they are missing, then makes sure an older
    /// commercial_payments table has JournalEntryId.
    /// </summary>
    private static async Task EnsurePaymentsTablesAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (!db.Database.IsMySql())
        {
            return;
        }

        // EnsureCreated covers the create-path; these guards add the tables on existing installs.
        if (!await TableExistsAsync(db, "commercial_payments", cancellationToken))
        {
            // The CREATE already includes JournalEntryId, so on a freshly created table the
            // upgrade check at the end of this method finds the column and adds nothing.
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `commercial_payments` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `TenantId` char(36) NOT NULL,\n" +
                "  `CompanyId` char(36) NOT NULL,\n" +
                "  `BranchId` char(36) NULL,\n" +
                "  `Number` varchar(50) NOT NULL,\n" +
                "  `Direction` varchar(16) NOT NULL,\n" +
                "  `State` varchar(32) NOT NULL,\n" +
                "  `PartyId` char(36) NOT NULL,\n" +
                "  `Amount` decimal(18,4) NOT NULL,\n" +
                "  `Currency` varchar(8) NOT NULL,\n" +
                "  `Method` varchar(32) NOT NULL,\n" +
                "  `AccountCode` varchar(32) NULL,\n" +
                "  `JournalEntryId` char(36) NULL,\n" +
                "  `PaidAt` datetime(6) NOT NULL,\n" +
                "  `CreatedAt` datetime(6) NOT NULL,\n" +
                "  `UpdatedAt` datetime(6) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`)\n" +
                ")",
                cancellationToken);
        }

        // Created independently of commercial_payments. Each table gets its own existence check,
        // so one can exist without the other.
        if (!await TableExistsAsync(db, "payment_allocations", cancellationToken))
        {
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `payment_allocations` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `PaymentId` char(36) NOT NULL,\n" +
                "  `InvoiceId` char(36) NOT NULL,\n" +
                "  `Amount` decimal(18,4) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`)\n" +
                ")",
                cancellationToken);
        }

        // Previously-installed payments tables may predate JournalEntryId; add on upgrade.
        if (await TableExistsAsync(db, "commercial_payments", cancellationToken))
        {
            // The table is probed again because on a non-fresh install it came from elsewhere and
            // may lack the column. The probe is cheap, and the add is a no-op when the CREATE
            // above already supplied the column.
            await AddColumnIfMissingAsync(db, "commercial_payments", "JournalEntryId", "char(36) NULL", cancellationToken);
        }
    }

    /// <summary>
    /// Creates the quote header and line tables, then adds the columns later features need.
    /// </summary>
    private static async Task EnsureQuotesTablesAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (!db.Database.IsMySql())
        {
            return;
        }

        // EnsureCreated covers the create-path; these guards add the tables on existing installs.
        if (!await TableExistsAsync(db, "commercial_quotes", cancellationToken))
        {
            // This CREATE has Direction but not ConvertedOrderId or SourceOpportunityId. A fresh
            // table therefore receives those two through the upgrade block below in the same call.
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `commercial_quotes` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `TenantId` char(36) NOT NULL,\n" +
                "  `CompanyId` char(36) NOT NULL,\n" +
                "  `BranchId` char(36) NULL,\n" +
                "  `Number` varchar(50) NOT NULL,\n" +
                "  `Direction` varchar(16) NOT NULL DEFAULT 'Sales',\n" +
                "  `State` varchar(32) NOT NULL,\n" +
                "  `PartyId` char(36) NOT NULL,\n" +
                "  `Currency` varchar(8) NOT NULL,\n" +
                "  `QuoteDate` datetime(6) NOT NULL,\n" +
                "  `ValidUntil` datetime(6) NULL,\n" +
                "  `Notes` longtext NULL,\n" +
                "  `Subtotal` decimal(18,4) NOT NULL,\n" +
                "  `TaxAmount` decimal(18,4) NOT NULL,\n" +
                "  `Total` decimal(18,4) NOT NULL,\n" +
                "  `ConvertedInvoiceId` char(36) NULL,\n" +
                "  `CreatedAt` datetime(6) NOT NULL,\n" +
                "  `UpdatedAt` datetime(6) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`)\n" +
                ")",
                cancellationToken);
        }

        // Lines link to their quote by QuoteId only. No key or index is declared on it here.
        if (!await TableExistsAsync(db, "commercial_quote_lines", cancellationToken))
        {
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `commercial_quote_lines` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `QuoteId` char(36) NOT NULL,\n" +
                "  `LineNo` int NOT NULL,\n" +
                "  `ProductId` char(36) NOT NULL,\n" +
                "  `Description` varchar(240) NULL,\n" +
                "  `Quantity` decimal(18,4) NOT NULL,\n" +
                "  `UnitPrice` decimal(18,4) NOT NULL,\n" +
                "  `TaxRate` decimal(18,4) NOT NULL,\n" +
                "  `LineAmount` decimal(18,4) NOT NULL,\n" +
                "  `TaxAmount` decimal(18,4) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`)\n" +
                ")",
                cancellationToken);
        }

        // Previously-installed quotes tables may predate the new columns; add on upgrade.
        if (await TableExistsAsync(db, "commercial_quotes", cancellationToken))
        {
            // ConvertedOrderId and SourceOpportunityId are always added on a newly created table.
            // Direction is only added on older tables, because the CREATE already has it.
            await AddColumnIfMissingAsync(db, "commercial_quotes", "ConvertedOrderId", "char(36) NULL", cancellationToken);
            await AddColumnIfMissingAsync(db, "commercial_quotes", "Direction", "varchar(16) NOT NULL DEFAULT 'Sales'", cancellationToken);
            await AddColumnIfMissingAsync(db, "commercial_quotes", "SourceOpportunityId", "char(36) NULL", cancellationToken);
        }
    }

    /// <summary>
    /// Creates the order header and line tables, then adds columns older tables may lack. Further
    /// commercial_orders columns come from the material-request and completion steps.
    /// </summary>
    private static async Task EnsureOrdersTablesAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (!db.Database.IsMySql())
        {
            return;
        }

        // EnsureCreated covers the create-path; these guards add the tables on existing installs.
        if (!await TableExistsAsync(db, "commercial_orders", cancellationToken))
        {
            // The CREATE has ConvertedDeliveryId and Direction, so on a fresh table the two
            // upgrade adds below find them and do nothing.
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `commercial_orders` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `TenantId` char(36) NOT NULL,\n" +
                "  `CompanyId` char(36) NOT NULL,\n" +
                "  `BranchId` char(36) NULL,\n" +
                "  `Number` varchar(50) NOT NULL,\n" +
                "  `Direction` varchar(16) NOT NULL DEFAULT 'Sales',\n" +
                "  `State` varchar(32) NOT NULL,\n" +
                "  `PartyId` char(36) NOT NULL,\n" +
                "  `SourceQuoteId` char(36) NULL,\n" +
                "  `ConvertedInvoiceId` char(36) NULL,\n" +
                "  `ConvertedDeliveryId` char(36) NULL,\n" +
                "  `WarehouseId` char(36) NULL,\n" +
                "  `Currency` varchar(8) NOT NULL,\n" +
                "  `OrderDate` datetime(6) NOT NULL,\n" +
                "  `DeliveryDate` datetime(6) NULL,\n" +
                "  `Notes` longtext NULL,\n" +
                "  `Subtotal` decimal(18,4) NOT NULL,\n" +
                "  `TaxAmount` decimal(18,4) NOT NULL,\n" +
                "  `Total` decimal(18,4) NOT NULL,\n" +
                "  `CreatedAt` datetime(6) NOT NULL,\n" +
                "  `UpdatedAt` datetime(6) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`)\n" +
                ")",
                cancellationToken);
        }

        if (!await TableExistsAsync(db, "commercial_order_lines", cancellationToken))
        {
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `commercial_order_lines` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `OrderId` char(36) NOT NULL,\n" +
                "  `LineNo` int NOT NULL,\n" +
                "  `ProductId` char(36) NOT NULL,\n" +
                "  `Description` varchar(240) NULL,\n" +
                "  `Quantity` decimal(18,4) NOT NULL,\n" +
                "  `UnitPrice` decimal(18,4) NOT NULL,\n" +
                "  `TaxRate` decimal(18,4) NOT NULL,\n" +
                "  `LineAmount` decimal(18,4) NOT NULL,\n" +
                "  `TaxAmount` decimal(18,4) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`)\n" +
                ")",
                cancellationToken);
        }

        // Previously-installed orders tables may predate the new columns; add on upgrade.
        if (await TableExistsAsync(db, "commercial_orders", cancellationToken))
        {
            // Direction is added with DEFAULT 'Sales', so existing orders on an upgraded install
            // all read as sales orders.
            await AddColumnIfMissingAsync(db, "commercial_orders", "ConvertedDeliveryId", "char(36) NULL", cancellationToken);
            await AddColumnIfMissingAsync(db, "commercial_orders", "Direction", "varchar(16) NOT NULL DEFAULT 'Sales'", cancellationToken);
        }
    }

    /// <summary>
    /// Creates the delivery header and line tables. The only later addition is Direction.
    /// </summary>
    private static async Task EnsureDeliveriesTablesAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (!db.Database.IsMySql())
        {
            return;
        }

        // EnsureCreated covers the create-path; these guards add the tables on existing installs.
        if (!await TableExistsAsync(db, "commercial_deliveries", cancellationToken))
        {
            // UpdateStock defaults to 1 here, matching the default the invoice upgrade gives the
            // same column on commercial_invoices.
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `commercial_deliveries` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `TenantId` char(36) NOT NULL,\n" +
                "  `CompanyId` char(36) NOT NULL,\n" +
                "  `BranchId` char(36) NULL,\n" +
                "  `Number` varchar(50) NOT NULL,\n" +
                "  `Direction` varchar(16) NOT NULL DEFAULT 'Sales',\n" +
                "  `State` varchar(32) NOT NULL,\n" +
                "  `PartyId` char(36) NOT NULL,\n" +
                "  `SourceOrderId` char(36) NULL,\n" +
                "  `ConvertedInvoiceId` char(36) NULL,\n" +
                "  `WarehouseId` char(36) NULL,\n" +
                "  `UpdateStock` tinyint(1) NOT NULL DEFAULT 1,\n" +
                "  `Currency` varchar(8) NOT NULL,\n" +
                "  `DeliveryDate` datetime(6) NOT NULL,\n" +
                "  `Notes` longtext NULL,\n" +
                "  `Subtotal` decimal(18,4) NOT NULL,\n" +
                "  `TaxAmount` decimal(18,4) NOT NULL,\n" +
                "  `Total` decimal(18,4) NOT NULL,\n" +
                "  `CreatedAt` datetime(6) NOT NULL,\n" +
                "  `UpdatedAt` datetime(6) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`)\n" +
                ")",
                cancellationToken);
        }

        if (!await TableExistsAsync(db, "commercial_delivery_lines", cancellationToken))
        {
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `commercial_delivery_lines` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `DeliveryId` char(36) NOT NULL,\n" +
                "  `LineNo` int NOT NULL,\n" +
                "  `ProductId` char(36) NOT NULL,\n" +
                "  `Description` varchar(240) NULL,\n" +
                "  `Quantity` decimal(18,4) NOT NULL,\n" +
                "  `UnitPrice` decimal(18,4) NOT NULL,\n" +
                "  `TaxRate` decimal(18,4) NOT NULL,\n" +
                "  `LineAmount` decimal(18,4) NOT NULL,\n" +
                "  `TaxAmount` decimal(18,4) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`)\n" +
                ")",
                cancellationToken);
        }

        // Previously-installed deliveries tables may predate the Direction column; add it on upgrade.
        if (await TableExistsAsync(db, "commercial_deliveries", cancellationToken))
        {
            // As with orders, existing deliveries get 'Sales' as their direction when the column
            // is added.
            await AddColumnIfMissingAsync(db, "commercial_deliveries", "Direction", "varchar(16) NOT NULL DEFAULT 'Sales'", cancellationToken);
        }
    }

    /// <summary>
    /// Creates the material request header and line tables, and links orders back to requests.
    /// </summary>
    private static async Task EnsureMaterialRequestTablesAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (!db.Database.IsMySql())
        {
            return;
        }

        // EnsureCreated covers the create-path; these guards add the tables on existing installs.
        if (!await TableExistsAsync(db, "commercial_material_requests", cancellationToken))
        {
            // Purpose defaults to 'Purchase', and PartyId is nullable, unlike the other commercial
            // headers.
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `commercial_material_requests` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `TenantId` char(36) NOT NULL,\n" +
                "  `CompanyId` char(36) NOT NULL,\n" +
                "  `BranchId` char(36) NULL,\n" +
                "  `Number` varchar(50) NOT NULL,\n" +
                "  `Purpose` varchar(16) NOT NULL DEFAULT 'Purchase',\n" +
                "  `State` varchar(32) NOT NULL,\n" +
                "  `PartyId` char(36) NULL,\n" +
                "  `WarehouseId` char(36) NULL,\n" +
                "  `Currency` varchar(8) NOT NULL,\n" +
                "  `RequestDate` datetime(6) NOT NULL,\n" +
                "  `RequiredDate` datetime(6) NULL,\n" +
                "  `Notes` longtext NULL,\n" +
                "  `Total` decimal(18,4) NOT NULL,\n" +
                "  `ConvertedOrderId` char(36) NULL,\n" +
                "  `CreatedAt` datetime(6) NOT NULL,\n" +
                "  `UpdatedAt` datetime(6) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`)\n" +
                ")",
                cancellationToken);
        }

        if (!await TableExistsAsync(db, "commercial_material_request_lines", cancellationToken))
        {
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `commercial_material_request_lines` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `RequestId` char(36) NOT NULL,\n" +
                "  `LineNo` int NOT NULL,\n" +
                "  `ProductId` char(36) NOT NULL,\n" +
                "  `Description` varchar(240) NULL,\n" +
                "  `Quantity` decimal(18,4) NOT NULL,\n" +
                "  `EstimatedRate` decimal(18,4) NOT NULL,\n" +
                "  `LineAmount` decimal(18,4) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`)\n" +
                ")",
                cancellationToken);
        }

        // Previously-installed orders tables may predate SourceRequestId; add on upgrade.
        if (await TableExistsAsync(db, "commercial_orders", cancellationToken))
        {
            // Guarded by the commercial_orders probe rather than by a request-table probe, because
            // the column belongs to orders.
            await AddColumnIfMissingAsync(db, "commercial_orders", "SourceRequestId", "char(36) NULL", cancellationToken);
        }
    }

    /// <summary>
    /// Adds optional product detail columns. It returns early both on non-MySQL providers and when
    /// products does not exist yet.
    /// </summary>
    private static async Task EnsureProductDetailColumnsAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (!db.Database.IsMySql() || !await TableExistsAsync(db, "products", cancellationToken))
        {
            return;
        }

        (string Column, string Definition)[] columns =
        [
            ("Description", "varchar(2000) NULL"),
            ("Barcode", "varchar(64) NULL"),
            ("UnitOfMeasure", "varchar(16) NOT NULL DEFAULT 'EA'"),
            ("ItemGroup", "varchar(80) NULL"),
            ("TaxCodeId", "char(36) NULL"),
            ("DefaultWarehouseId", "char(36) NULL"),
            ("LocalName", "varchar(200) NULL"),
            ("Status", "varchar(16) NOT NULL DEFAULT 'Active'"),
            ("ActiveFrom", "datetime(6) NULL"),
            ("ActiveTo", "datetime(6) NULL"),
            ("Segment", "varchar(64) NULL"),
            ("LeadTimeDays", "int NULL"),
            ("UpdatedAt", "datetime(6) NULL"),
        ];

        foreach (var (Column, Definition) in columns)
        {
            await AddColumnIfMissingAsync(db, "products", Column, Definition, cancellationToken);
        }
    }

    /// <summary>
    /// Adds party detail columns, then repairs the CreatedAt and UpdatedAt values. It only runs on
    /// MySQL when the parties table exists.
    /// </summary>
    private static async Task EnsurePartyDetailColumnsAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (!db.Database.IsMySql() || !await TableExistsAsync(db, "parties", cancellationToken))
        {
            return;
        }

        (string Column, string Definition)[] columns =
        [
            ("Code", "varchar(64) NOT NULL DEFAULT ''"),
            ("LocalName", "varchar(200) NULL"),
            ("ShortName", "varchar(80) NULL"),
            ("GivenName", "varchar(80) NULL"),
            ("FamilyName", "varchar(80) NULL"),
            ("Status", "varchar(16) NOT NULL DEFAULT 'Active'"),
            ("Phone", "varchar(40) NULL"),
            ("Mobile", "varchar(40) NULL"),
            ("Website", "varchar(200) NULL"),
            ("Currency", "varchar(8) NOT NULL DEFAULT 'EGP'"),
            ("PaymentTerms", "varchar(64) NULL"),
            ("CreditLimit", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("Notes", "varchar(2000) NULL"),
            ("UpdatedAt", "datetime(6) NULL"),
            ("ActiveFrom", "datetime(6) NULL"),
            ("ActiveTo", "datetime(6) NULL"),
            ("PriceListCode", "varchar(64) NULL"),
            ("SalesPerson", "varchar(80) NULL"),
            ("TerritoryCode", "varchar(64) NULL"),
            ("CustomerGroup", "varchar(64) NULL"),
            ("Segment", "varchar(64) NULL"),
        ];

        // Code is added as NOT NULL DEFAULT '', so existing parties end up with an empty code
        // rather than NULL.
        foreach (var (Column, Definition) in columns)
        {
            await AddColumnIfMissingAsync(db, "parties", Column, Definition, cancellationToken);
        }

        // Sets CreatedAt to the current UTC time when it is NULL or a zero date, matched by its
        // text form starting with "0000". This runs on every call, but once repaired the rows no
        // longer match.
        await db.Database.ExecuteSqlRawAsync(
            "UPDATE `parties`\n" +
            "SET `CreatedAt` = UTC_TIMESTAMP(6)\n" +
            "WHERE `CreatedAt` IS NULL OR CAST(`CreatedAt` AS CHAR) LIKE '0000%'",
            cancellationToken);
        // Must run after the CreatedAt repair, so that a missing UpdatedAt copies the corrected
        // CreatedAt. COALESCE falls back to the current UTC time only when CreatedAt is still
        // NULL.
        await db.Database.ExecuteSqlRawAsync(
            "UPDATE `parties`\n" +
            "SET `UpdatedAt` = COALESCE(`CreatedAt`, UTC_TIMESTAMP(6))\n" +
            "WHERE `UpdatedAt` IS NULL OR CAST(`UpdatedAt` AS CHAR) LIKE '0000%'",
            cancellationToken);
    }

    /// <summary>
    /// Creates the party address and contact tables with an index on PartyId. Each table is checked
    /// on its own.
    /// </summary>
    private static async Task EnsurePartyDirectoryTablesAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (!db.Database.IsMySql())
        {
            return;
        }

        if (!await TableExistsAsync(db, "party_addresses", cancellationToken))
        {
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `party_addresses` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `TenantId` char(36) NOT NULL,\n" +
                "  `PartyId` char(36) NOT NULL,\n" +
                "  `Kind` varchar(16) NOT NULL,\n" +
                "  `Line1` varchar(240) NOT NULL,\n" +
                "  `Line2` varchar(240) NULL,\n" +
                "  `City` varchar(80) NOT NULL,\n" +
                "  `Region` varchar(80) NULL,\n" +
                "  `PostalCode` varchar(24) NULL,\n" +
                "  `CountryCode` varchar(8) NOT NULL,\n" +
                "  `IsDefault` tinyint(1) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`),\n" +
                "  KEY `ix_party_addresses_party` (`PartyId`)\n" +
                ")",
                cancellationToken);
        }

        if (!await TableExistsAsync(db, "party_contacts", cancellationToken))
        {
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `party_contacts` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `TenantId` char(36) NOT NULL,\n" +
                "  `PartyId` char(36) NOT NULL,\n" +
                "  `Name` varchar(160) NOT NULL,\n" +
                "  `Title` varchar(80) NULL,\n" +
                "  `Email` varchar(191) NULL,\n" +
                "  `Phone` varchar(40) NULL,\n" +
                "  `Mobile` varchar(40) NULL,\n" +
                "  `IsPrimary` tinyint(1) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`),\n" +
                "  KEY `ix_party_contacts_party` (`PartyId`)\n" +
                ")",
                cancellationToken);
        }

        // Department is not in the CREATE above, so a newly created contacts table always receives
        // it here as well.
        if (await TableExistsAsync(db, "party_contacts", cancellationToken))
        {
            await AddColumnIfMissingAsync(db, "party_contacts", "Department", "varchar(80) NULL", cancellationToken);
        }
    }

    /// <summary>
    /// Adds Code to roles and creates the shell settings table. These are independent actions in
    /// one step.
    /// </summary>
    private static async Task EnsureSecuritySettingsAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (!db.Database.IsMySql())
        {
            return;
        }

        if (await TableExistsAsync(db, "roles", cancellationToken))
        {
            // Existing roles get an empty string as their Code.
            await AddColumnIfMissingAsync(db, "roles", "Code", "varchar(64) NOT NULL DEFAULT ''", cancellationToken);
        }

        // UserId is nullable, so a row can carry settings that are not tied to one user.
        if (!await TableExistsAsync(db, "shell_settings", cancellationToken))
        {
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `shell_settings` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `TenantId` char(36) NOT NULL,\n" +
                "  `UserId` char(36) NULL,\n" +
                "  `MenuOrderJson` longtext NOT NULL,\n" +
                "  `HiddenMenusJson` longtext NOT NULL,\n" +
                "  `Accent` varchar(16) NOT NULL,\n" +
                "  `Shell` varchar(16) NOT NULL,\n" +
                "  `Density` varchar(24) NOT NULL,\n" +
                "  `UpdatedAt` datetime(6) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`)\n" +
                ")",
                cancellationToken);
        }
    }

    // Per-user pins / favorites persisted server-side.
    private static async Task EnsureNavigationPinsTableAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        // Creates the table once on MySQL and leaves an existing one as it is. Later columns come
        // from the completion step.
        if (!db.Database.IsMySql())
        {
            return;
        }

        if (await TableExistsAsync(db, "navigation_pins", cancellationToken))
        {
            return;
        }

        // The unique key allows at most one pin per tenant, user, kind and item. A second insert
        // of the same four values fails rather than creating a duplicate.
        await db.Database.ExecuteSqlRawAsync(
            "CREATE TABLE `navigation_pins` (\n" +
            "  `Id` char(36) NOT NULL,\n" +
            "  `TenantId` char(36) NOT NULL,\n" +
            "  `UserId` char(36) NOT NULL,\n" +
            "  `Kind` varchar(16) NOT NULL,\n" +
            "  `ItemId` varchar(64) NOT NULL,\n" +
            "  `Label` varchar(120) NULL,\n" +
            "  `SortOrder` int NOT NULL,\n" +
            "  `UpdatedAt` datetime(6) NOT NULL,\n" +
            "  PRIMARY KEY (`Id`),\n" +
            "  UNIQUE KEY `IX_navigation_pins_user_kind_item` (`TenantId`, `UserId`, `Kind`, `ItemId`)\n" +
            ")",
            cancellationToken);
    }

    /// <summary>
    /// Creates the stock entry header and line tables when they are missing.
    /// </summary>
    private static async Task EnsureStockEntryTablesAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (!db.Database.IsMySql())
        {
            return;
        }

        if (!await TableExistsAsync(db, "stock_entries", cancellationToken))
        {
            // ToWarehouseId is nullable while WarehouseId is required, so an entry always has a
            // source warehouse and only sometimes a target.
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `stock_entries` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `TenantId` char(36) NOT NULL,\n" +
                "  `CompanyId` char(36) NOT NULL,\n" +
                "  `BranchId` char(36) NULL,\n" +
                "  `Number` varchar(64) NOT NULL,\n" +
                "  `Kind` varchar(16) NOT NULL,\n" +
                "  `WarehouseId` char(36) NOT NULL,\n" +
                "  `ToWarehouseId` char(36) NULL,\n" +
                "  `Memo` varchar(500) NOT NULL,\n" +
                "  `State` varchar(16) NOT NULL,\n" +
                "  `EntryDate` datetime(6) NOT NULL,\n" +
                "  `CreatedAt` datetime(6) NOT NULL,\n" +
                "  `PostedAt` datetime(6) NULL,\n" +
                "  PRIMARY KEY (`Id`)\n" +
                ")",
                cancellationToken);
        }

        // Lines are indexed by StockEntryId for lookups by their parent entry.
        if (!await TableExistsAsync(db, "stock_entry_lines", cancellationToken))
        {
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `stock_entry_lines` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `StockEntryId` char(36) NOT NULL,\n" +
                "  `ProductId` char(36) NOT NULL,\n" +
                "  `Quantity` decimal(18,4) NOT NULL,\n" +
                "  `Notes` varchar(255) NULL,\n" +
                "  PRIMARY KEY (`Id`),\n" +
                "  KEY `IX_stock_entry_lines_entry` (`StockEntryId`)\n" +
                ")",
                cancellationToken);
        }
    }

    // Bank statement reconciliation (statement vs. a cash book).
    private static async Task EnsureBankReconciliationTablesAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        // Creates the reconciliation header and line tables, both explicitly as InnoDB.
        if (!db.Database.IsMySql())
        {
            return;
        }

        if (!await TableExistsAsync(db, "bank_reconciliations", cancellationToken))
        {
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `bank_reconciliations` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `TenantId` char(36) NOT NULL,\n" +
                "  `CompanyId` char(36) NOT NULL,\n" +
                "  `CashBookId` char(36) NOT NULL,\n" +
                "  `Number` varchar(64) NOT NULL,\n" +
                "  `StatementDate` datetime(6) NOT NULL,\n" +
                "  `StatementBalance` decimal(18,4) NOT NULL,\n" +
                "  `Memo` varchar(500) NOT NULL,\n" +
                "  `State` varchar(16) NOT NULL,\n" +
                "  `CreatedAt` datetime(6) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`),\n" +
                "  KEY `ix_bank_rec_company` (`CompanyId`)\n" +
                ") ENGINE=InnoDB",
                cancellationToken);
        }

        // PaymentId is nullable, so a statement line can exist before it is matched to a payment.
        if (!await TableExistsAsync(db, "bank_reconciliation_lines", cancellationToken))
        {
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `bank_reconciliation_lines` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `ReconciliationId` char(36) NOT NULL,\n" +
                "  `LineDate` datetime(6) NOT NULL,\n" +
                "  `Amount` decimal(18,4) NOT NULL,\n" +
                "  `Memo` varchar(255) NOT NULL,\n" +
                "  `PaymentId` char(36) NULL,\n" +
                "  `Status` varchar(16) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`),\n" +
                "  KEY `IX_bank_rec_lines_rec` (`ReconciliationId`)\n" +
                ") ENGINE=InnoDB",
                cancellationToken);
        }
    }

    // CRM lead → opportunity pipeline.
    private static async Task EnsureCrmPipelineTablesAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        // Creates the lead and opportunity tables, each indexed by CompanyId.
        if (!db.Database.IsMySql())
        {
            return;
        }

        if (!await TableExistsAsync(db, "crm_leads", cancellationToken))
        {
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `crm_leads` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `TenantId` char(36) NOT NULL,\n" +
                "  `CompanyId` char(36) NOT NULL,\n" +
                "  `BranchId` char(36) NULL,\n" +
                "  `Number` varchar(64) NOT NULL,\n" +
                "  `Title` varchar(191) NOT NULL,\n" +
                "  `Email` varchar(191) NULL,\n" +
                "  `Phone` varchar(64) NULL,\n" +
                "  `Notes` varchar(500) NULL,\n" +
                "  `PartyId` char(36) NULL,\n" +
                "  `ConvertedOpportunityId` char(36) NULL,\n" +
                "  `State` varchar(16) NOT NULL,\n" +
                "  `CreatedAt` datetime(6) NOT NULL,\n" +
                "  `UpdatedAt` datetime(6) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`),\n" +
                "  KEY `ix_crm_leads_company` (`CompanyId`)\n" +
                ") ENGINE=InnoDB",
                cancellationToken);
        }

        // LeadId and ConvertedQuoteId are nullable, so an opportunity need not come from a lead or
        // lead to a quote.
        if (!await TableExistsAsync(db, "crm_opportunities", cancellationToken))
        {
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `crm_opportunities` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `TenantId` char(36) NOT NULL,\n" +
                "  `CompanyId` char(36) NOT NULL,\n" +
                "  `BranchId` char(36) NULL,\n" +
                "  `Number` varchar(64) NOT NULL,\n" +
                "  `Title` varchar(191) NOT NULL,\n" +
                "  `LeadId` char(36) NULL,\n" +
                "  `PartyId` char(36) NULL,\n" +
                "  `ExpectedAmount` decimal(18,4) NOT NULL,\n" +
                "  `Currency` varchar(8) NOT NULL,\n" +
                "  `Notes` varchar(500) NULL,\n" +
                "  `ConvertedQuoteId` char(36) NULL,\n" +
                "  `State` varchar(16) NOT NULL,\n" +
                "  `CreatedAt` datetime(6) NOT NULL,\n" +
                "  `UpdatedAt` datetime(6) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`),\n" +
                "  KEY `ix_crm_opp_company` (`CompanyId`)\n" +
                ") ENGINE=InnoDB",
                cancellationToken);
        }
    }

    /// <summary>
    /// Creates the document definition and template tables when they are missing.
    /// </summary>
    private static async Task EnsureDocumentOutputTablesAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (!db.Database.IsMySql())
        {
            return;
        }

        if (!await TableExistsAsync(db, "document_definitions", cancellationToken))
        {
            // Definitions carry no TenantId column, unlike templates.
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `document_definitions` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `Code` varchar(64) NOT NULL,\n" +
                "  `NameAr` varchar(191) NOT NULL,\n" +
                "  `Category` varchar(32) NOT NULL,\n" +
                "  `Source` varchar(32) NOT NULL,\n" +
                "  `IsActive` tinyint(1) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`)\n" +
                ")",
                cancellationToken);
        }

        // CompanyId is nullable, so a template can apply to a whole tenant. Templates point at
        // their definition through DefinitionId.
        if (!await TableExistsAsync(db, "document_templates", cancellationToken))
        {
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `document_templates` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `TenantId` char(36) NOT NULL,\n" +
                "  `CompanyId` char(36) NULL,\n" +
                "  `DefinitionId` char(36) NOT NULL,\n" +
                "  `Code` varchar(80) NOT NULL,\n" +
                "  `NameAr` varchar(191) NOT NULL,\n" +
                "  `Language` varchar(8) NOT NULL,\n" +
                "  `Direction` varchar(8) NOT NULL,\n" +
                "  `PaperSize` varchar(16) NOT NULL,\n" +
                "  `Kind` varchar(24) NOT NULL,\n" +
                "  `IsDefault` tinyint(1) NOT NULL,\n" +
                "  `IsSystem` tinyint(1) NOT NULL,\n" +
                "  `Status` varchar(24) NOT NULL,\n" +
                "  `Version` int NOT NULL,\n" +
                "  `BodyHtml` longtext NOT NULL,\n" +
                "  `UpdatedAt` datetime(6) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`)\n" +
                ")",
                cancellationToken);
        }
    }

    // Hierarchical COA columns (ParentId / Level / Path) on an existing accounts table.
    // Column-existence guarded so re-running against an installed DB is a no-op.
    private static async Task EnsureAccountHierarchyColumnsAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        // Returns early unless the provider is MySQL and accounts already exists, because there
        // are only columns to add here.
        if (!db.Database.IsMySql() || !await TableExistsAsync(db, "accounts", cancellationToken))
        {
            return;
        }

        (string Column, string Definition)[] columns =
        [
            ("LocalName", "varchar(191) NOT NULL DEFAULT ''"),
            ("Kind", "varchar(16) NOT NULL DEFAULT 'Posting'"),
            ("Status", "varchar(16) NOT NULL DEFAULT 'Active'"),
            ("NormalBalance", "varchar(8) NOT NULL DEFAULT 'Debit'"),
            ("ParentId", "char(36) NULL"),
            ("Level", "int NOT NULL DEFAULT 0"),
            ("Path", "varchar(512) NOT NULL DEFAULT ''"),
            ("CurrencyCode", "varchar(8) NULL"),
            ("IsFrozen", "tinyint(1) NOT NULL DEFAULT 0"),
            ("SortOrder", "int NOT NULL DEFAULT 0"),
            ("RangeFrom", "varchar(32) NULL"),
            ("RangeTo", "varchar(32) NULL"),
            ("Notes", "varchar(512) NULL"),
            ("UseInReports", "tinyint(1) NOT NULL DEFAULT 1"),
            ("UseInBudgets", "tinyint(1) NOT NULL DEFAULT 0"),
            ("BranchId", "char(36) NOT NULL DEFAULT '00000000-0000-0000-0000-000000000000'"),
            ("LocalCode", "varchar(32) NOT NULL DEFAULT ''"),
        ];

        // Existing accounts receive each NOT NULL column's default. For example, Level becomes 0
        // and Path becomes an empty string until other code fills them.
        foreach (var (Column, Definition) in columns)
        {
            await AddColumnIfMissingAsync(db, "accounts", Column, Definition, cancellationToken);
        }
    }

    /// <summary>
    /// One-column step, kept apart from the organization step and called before it.
    /// </summary>
    private static async Task EnsureBranchActivityColumnAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (!db.Database.IsMySql() || !await TableExistsAsync(db, "branches", cancellationToken))
        {
            return;
        }

        // Nullable, so existing branches keep no industry code.
        await AddColumnIfMissingAsync(db, "branches", "IndustryCode", "varchar(64) NULL", cancellationToken);
    }

    /// <summary>
    /// Adds company and branch columns on MySQL, then normalizes company and branch rows on every
    /// provider through EF change tracking.
    /// </summary>
    private static async Task EnsureOrganizationColumnsAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        // Only the column additions are MySQL-specific. The data normalization below runs on any
        // provider.
        if (db.Database.IsMySql())
        {
            if (await TableExistsAsync(db, "companies", cancellationToken))
            {
                (string Column, string Definition)[] columns =
                [
                    ("LocalName", "varchar(191) NOT NULL DEFAULT ''"),
                    ("ShortName", "varchar(80) NULL"),
                    ("Status", "varchar(16) NOT NULL DEFAULT 'Active'"),
                    ("TaxId", "varchar(64) NULL"),
                    ("Phone", "varchar(64) NULL"),
                    ("Email", "varchar(191) NULL"),
                    ("Website", "varchar(191) NULL"),
                    ("AddressLine", "varchar(500) NULL"),
                    ("City", "varchar(80) NULL"),
                    ("FiscalYearStartMonth", "int NOT NULL DEFAULT 1"),
                    ("Notes", "varchar(2000) NULL"),
                    ("UpdatedAt", "datetime(6) NULL"),
                ];

                // FiscalYearStartMonth defaults to 1 for existing companies, which the range check
                // below also enforces.
                foreach (var (Column, Definition) in columns)
                {
                    await AddColumnIfMissingAsync(db, "companies", Column, Definition, cancellationToken);
                }
            }

            if (await TableExistsAsync(db, "branches", cancellationToken))
            {
                (string Column, string Definition)[] columns =
                [
                    ("LocalName", "varchar(191) NULL"),
                    ("Status", "varchar(16) NOT NULL DEFAULT 'Active'"),
                    ("IsDefault", "tinyint(1) NOT NULL DEFAULT 0"),
                    ("Phone", "varchar(64) NULL"),
                    ("AddressLine", "varchar(500) NULL"),
                    ("City", "varchar(80) NULL"),
                    ("Notes", "varchar(2000) NULL"),
                    ("CreatedAt", "datetime(6) NULL"),
                    ("UpdatedAt", "datetime(6) NULL"),
                ];

                // IsDefault defaults to 0, leaving every existing branch non-default until the
                // grouping step below runs.
                foreach (var (Column, Definition) in columns)
                {
                    await AddColumnIfMissingAsync(db, "branches", Column, Definition, cancellationToken);
                }
            }
        }

        // Loads every company into the change tracker. Fixes made to these tracked entities are
        // saved together at the end.
        foreach (var company in await db.Companies.ToListAsync(cancellationToken))
        {
            // A blank local name falls back to the main name. For example, a company whose Name is
            // "Main Co" and whose LocalName is empty gets the LocalName "Main Co".
            if (string.IsNullOrWhiteSpace(company.LocalName))
            {
                company.LocalName = company.Name;
            }
            if (string.IsNullOrWhiteSpace(company.Status))
            {
                company.Status = "Active";
            }
            // A month outside 1 to 12 is reset to January. For example, 0 becomes 1 and 13 becomes
            // 1, while 7 is kept.
            if (company.FiscalYearStartMonth is < 1 or > 12)
            {
                company.FiscalYearStartMonth = 1;
            }
        }

        // Materialized as a list because it is enumerated twice: once to fix fields and once to
        // group by company.
        var branches = await db.Branches.ToListAsync(cancellationToken);
        foreach (var branch in branches)
        {
            if (string.IsNullOrWhiteSpace(branch.LocalName))
            {
                branch.LocalName = branch.Name;
            }
            if (string.IsNullOrWhiteSpace(branch.Status))
            {
                branch.Status = "Active";
            }
        }

        // Branches are grouped by CompanyId, so each company's branches are passed to
        // OrganizationRules.EnsureOneDefault as a separate set.
        foreach (var group in branches.GroupBy(b => b.CompanyId))
        {
            OrganizationRules.EnsureOneDefault(group);
        }

        // SaveChangesAsync only runs when a property above was actually modified. A database that
        // is already normalized sees no writes.
        if (db.ChangeTracker.HasChanges())
        {
            await db.SaveChangesAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Creates price lists, price list items and payment terms, then forces the InnoDB engine on
    /// all three.
    /// </summary>
    private static async Task EnsureCommercialCatalogTablesAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (!db.Database.IsMySql())
        {
            return;
        }

        if (!await TableExistsAsync(db, "price_lists", cancellationToken))
        {
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `price_lists` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `TenantId` char(36) NOT NULL,\n" +
                "  `CompanyId` char(36) NOT NULL,\n" +
                "  `Code` varchar(32) NOT NULL,\n" +
                "  `Name` varchar(160) NOT NULL,\n" +
                "  `Currency` varchar(8) NOT NULL,\n" +
                "  `Kind` varchar(16) NOT NULL,\n" +
                "  `IsDefault` tinyint(1) NOT NULL,\n" +
                "  `Status` varchar(16) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`),\n" +
                "  KEY `ix_price_lists_company` (`CompanyId`)\n" +
                ") ENGINE=InnoDB",
                cancellationToken);
        }

        // Items link to their list by PriceListId, with a key on it, and store one Rate per
        // product.
        if (!await TableExistsAsync(db, "price_list_items", cancellationToken))
        {
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `price_list_items` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `PriceListId` char(36) NOT NULL,\n" +
                "  `ProductId` char(36) NOT NULL,\n" +
                "  `Rate` decimal(18,4) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`),\n" +
                "  KEY `ix_price_list_items_list` (`PriceListId`)\n" +
                ") ENGINE=InnoDB",
                cancellationToken);
        }

        if (!await TableExistsAsync(db, "payment_terms", cancellationToken))
        {
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `payment_terms` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `TenantId` char(36) NOT NULL,\n" +
                "  `CompanyId` char(36) NOT NULL,\n" +
                "  `Code` varchar(32) NOT NULL,\n" +
                "  `Name` varchar(160) NOT NULL,\n" +
                "  `DueDays` int NOT NULL,\n" +
                "  `IsDefault` tinyint(1) NOT NULL,\n" +
                "  `Status` varchar(16) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`),\n" +
                "  KEY `ix_payment_terms_company` (`CompanyId`)\n" +
                ") ENGINE=InnoDB",
                cancellationToken);
        }

        // Runs on every call, not only after a create, so tables that already existed with another
        // engine are switched to InnoDB. The table names are fixed literals placed inside
        // backquotes.
        foreach (string table in new[] { "price_lists", "price_list_items", "payment_terms" })
        {
            await db.Database.ExecuteSqlRawAsync($"ALTER TABLE `{table}` ENGINE=InnoDB", cancellationToken);
        }
    }

    /// <summary>
    /// Creates cost centers, sales territories, cash books and fiscal periods, each indexed by
    /// CompanyId. Each table gets its own existence check.
    /// </summary>
    private static async Task EnsureFinanceDimensionTablesAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (!db.Database.IsMySql())
        {
            return;
        }

        if (!await TableExistsAsync(db, "cost_centers", cancellationToken))
        {
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `cost_centers` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `TenantId` char(36) NOT NULL,\n" +
                "  `CompanyId` char(36) NOT NULL,\n" +
                "  `Code` varchar(32) NOT NULL,\n" +
                "  `Name` varchar(160) NOT NULL,\n" +
                "  `Status` varchar(16) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`),\n" +
                "  KEY `ix_cost_centers_company` (`CompanyId`)\n" +
                ") ENGINE=InnoDB",
                cancellationToken);
        }

        if (!await TableExistsAsync(db, "sales_territories", cancellationToken))
        {
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `sales_territories` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `TenantId` char(36) NOT NULL,\n" +
                "  `CompanyId` char(36) NOT NULL,\n" +
                "  `BranchId` char(36) NULL,\n" +
                "  `Code` varchar(32) NOT NULL,\n" +
                "  `Name` varchar(160) NOT NULL,\n" +
                "  `Status` varchar(16) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`),\n" +
                "  KEY `ix_sales_territories_company` (`CompanyId`)\n" +
                ") ENGINE=InnoDB",
                cancellationToken);
        }

        // AccountCode is nullable. OpeningBalance and BranchId are added by later steps.
        if (!await TableExistsAsync(db, "cash_books", cancellationToken))
        {
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `cash_books` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `TenantId` char(36) NOT NULL,\n" +
                "  `CompanyId` char(36) NOT NULL,\n" +
                "  `Code` varchar(32) NOT NULL,\n" +
                "  `Name` varchar(160) NOT NULL,\n" +
                "  `Kind` varchar(16) NOT NULL,\n" +
                "  `Currency` varchar(8) NOT NULL,\n" +
                "  `AccountCode` varchar(32) NULL,\n" +
                "  `Status` varchar(16) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`),\n" +
                "  KEY `ix_cash_books_company` (`CompanyId`)\n" +
                ") ENGINE=InnoDB",
                cancellationToken);
        }

        // StartDate and EndDate are both required, and YearCode groups periods within a year.
        if (!await TableExistsAsync(db, "fiscal_periods", cancellationToken))
        {
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `fiscal_periods` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `TenantId` char(36) NOT NULL,\n" +
                "  `CompanyId` char(36) NOT NULL,\n" +
                "  `YearCode` varchar(16) NOT NULL,\n" +
                "  `Code` varchar(32) NOT NULL,\n" +
                "  `Name` varchar(160) NOT NULL,\n" +
                "  `StartDate` datetime(6) NOT NULL,\n" +
                "  `EndDate` datetime(6) NOT NULL,\n" +
                "  `Status` varchar(16) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`),\n" +
                "  KEY `ix_fiscal_periods_company` (`CompanyId`)\n" +
                ") ENGINE=InnoDB",
                cancellationToken);
        }
    }

    /// <summary>
    /// Creates the language and translation-entry tables when they are missing.
    /// </summary>
    private static async Task EnsureI18nTablesAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (!db.Database.IsMySql())
        {
            return;
        }

        if (!await TableExistsAsync(db, "i18n_languages", cancellationToken))
        {
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `i18n_languages` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `TenantId` char(36) NOT NULL,\n" +
                "  `Code` varchar(16) NOT NULL,\n" +
                "  `Dictionary` varchar(8) NOT NULL,\n" +
                "  `Name` varchar(80) NOT NULL,\n" +
                "  `NativeName` varchar(80) NOT NULL,\n" +
                "  `Direction` varchar(8) NOT NULL,\n" +
                "  `IsSystem` tinyint(1) NOT NULL,\n" +
                "  `Status` varchar(16) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`),\n" +
                "  KEY `ix_i18n_languages_tenant` (`TenantId`)\n" +
                ") ENGINE=InnoDB",
                cancellationToken);
        }

        // Key and Value are column names here. The composite index serves lookups by tenant and
        // locale.
        if (!await TableExistsAsync(db, "i18n_entries", cancellationToken))
        {
            await db.Database.ExecuteSqlRawAsync(
                "CREATE TABLE `i18n_entries` (\n" +
                "  `Id` char(36) NOT NULL,\n" +
                "  `TenantId` char(36) NOT NULL,\n" +
                "  `Locale` varchar(16) NOT NULL,\n" +
                "  `Key` varchar(128) NOT NULL,\n" +
                "  `Value` varchar(512) NOT NULL,\n" +
                "  PRIMARY KEY (`Id`),\n" +
                "  KEY `ix_i18n_entries_locale` (`TenantId`, `Locale`)\n" +
                ") ENGINE=InnoDB",
                cancellationToken);
        }
    }

    // EnsureCreatedAsync never adds a column to an existing table, so tables whose schema
    // predates the book-scoping columns get them added here.
    private static async Task EnsureBooksIsolationColumnsAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        // Skips entirely on non-MySQL providers, where only EnsureCreatedAsync shapes these
        // tables.
        if (!db.Database.IsMySql())
        {
            return;
        }

        // The list includes tables created earlier in this same run as well as model tables. Only
        // tax_codes receives two columns, CompanyId and BranchId. Every definition is nullable, so
        // existing rows are left unscoped.
        var columns = new (string Table, string Column, string Definition)[]
        {
            ("parties", "BranchId", "char(36) NULL"),
            ("products", "BranchId", "char(36) NULL"),
            ("warehouses", "BranchId", "char(36) NULL"),
            ("stock_ledger", "BranchId", "char(36) NULL"),
            ("tax_codes", "CompanyId", "char(36) NULL"),
            ("tax_codes", "BranchId", "char(36) NULL"),
            ("employees", "BranchId", "char(36) NULL"),
            ("assets", "BranchId", "char(36) NULL"),
            ("projects", "BranchId", "char(36) NULL"),
            ("price_lists", "BranchId", "char(36) NULL"),
            ("payment_terms", "BranchId", "char(36) NULL"),
            ("cost_centers", "BranchId", "char(36) NULL"),
            ("cash_books", "BranchId", "char(36) NULL"),
            ("fiscal_periods", "BranchId", "char(36) NULL"),
            ("bank_reconciliations", "BranchId", "char(36) NULL"),
            ("journal_entries", "BranchId", "char(36) NULL"),
            ("portal_users", "BranchId", "char(36) NULL"),
            ("e_invoices", "BranchId", "char(36) NULL"),
        };

        foreach (var (table, column, definition) in columns)
        {
            // A table that does not exist, for example on an install without that module, is
            // skipped rather than failing the startup.
            if (!await TableExistsAsync(db, table, cancellationToken))
            {
                continue;
            }

            await AddColumnIfMissingAsync(db, table, column, definition, cancellationToken);
        }
    }

    // Per-tenant record of an installed industry package; (tenant+company+pack) is unique.
    private static async Task EnsurePackageEntitlementsTableAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        // Returns early on non-MySQL providers and when the table already exists, so the CREATE
        // runs at most once.
        if (!db.Database.IsMySql() || await TableExistsAsync(db, "package_entitlements", cancellationToken))
        {
            return;
        }

        // The unique key allows only one row per tenant, company and package. PreviousVersion is
        // nullable, so a first install has no prior version.
        await db.Database.ExecuteSqlRawAsync(
            "CREATE TABLE `package_entitlements` (\n" +
            "  `Id` char(36) NOT NULL,\n" +
            "  `TenantId` char(36) NOT NULL,\n" +
            "  `CompanyId` char(36) NOT NULL,\n" +
            "  `PackageId` varchar(80) NOT NULL,\n" +
            "  `Version` varchar(32) NOT NULL,\n" +
            "  `PreviousVersion` varchar(32) NULL,\n" +
            "  `Status` varchar(16) NOT NULL,\n" +
            "  `InstalledAt` datetime(6) NOT NULL,\n" +
            "  `InstalledBy` char(36) NULL,\n" +
            "  `UpdatedAt` datetime(6) NOT NULL,\n" +
            "  PRIMARY KEY (`Id`),\n" +
            "  UNIQUE KEY `IX_package_entitlements_company_pack` (`TenantId`, `CompanyId`, `PackageId`)\n" +
            ")",
            cancellationToken);
    }

    // Per-record file attachments, indexed by the record they belong to.
    private static async Task EnsureFileAttachmentsTableAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        // Same early-return guard as the other single-table steps.
        if (!db.Database.IsMySql() || await TableExistsAsync(db, "file_attachments", cancellationToken))
        {
            return;
        }

        // Size is bigint, so attachment sizes above the int range fit. StorageKey is stored
        // instead of the file content, and the index follows tenant, entity and record.
        await db.Database.ExecuteSqlRawAsync(
            "CREATE TABLE `file_attachments` (\n" +
            "  `Id` char(36) NOT NULL,\n" +
            "  `TenantId` char(36) NOT NULL,\n" +
            "  `CompanyId` char(36) NOT NULL,\n" +
            "  `BranchId` char(36) NULL,\n" +
            "  `Entity` varchar(32) NOT NULL,\n" +
            "  `RecordId` char(36) NOT NULL,\n" +
            "  `FileName` varchar(191) NOT NULL,\n" +
            "  `ContentType` varchar(120) NOT NULL,\n" +
            "  `Size` bigint NOT NULL,\n" +
            "  `StorageKey` varchar(260) NOT NULL,\n" +
            "  `CreatedAt` datetime(6) NOT NULL,\n" +
            "  PRIMARY KEY (`Id`),\n" +
            "  KEY `IX_file_attachments_record` (`TenantId`, `Entity`, `RecordId`)\n" +
            ") ENGINE=InnoDB",
            cancellationToken);
    }

    // Field-level security: per (tenant, role, doctype) field mode.
    private static async Task EnsureFieldPoliciesTableAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        // Created once on MySQL. A later change to its columns would need an explicit add here.
        if (!db.Database.IsMySql() || await TableExistsAsync(db, "field_policies", cancellationToken))
        {
            return;
        }

        // The unique key allows at most one Mode per tenant, role, document type and field.
        await db.Database.ExecuteSqlRawAsync(
            "CREATE TABLE `field_policies` (\n" +
            "  `Id` char(36) NOT NULL,\n" +
            "  `TenantId` char(36) NOT NULL,\n" +
            "  `RoleId` char(36) NOT NULL,\n" +
            "  `DocType` varchar(32) NOT NULL,\n" +
            "  `Field` varchar(64) NOT NULL,\n" +
            "  `Mode` varchar(16) NOT NULL,\n" +
            "  PRIMARY KEY (`Id`),\n" +
            "  UNIQUE KEY `IX_field_policies_role_field` (`TenantId`, `RoleId`, `DocType`, `Field`)\n" +
            ") ENGINE=InnoDB",
            cancellationToken);
    }

    /// <summary>
    /// Creates the per-invoice installment table once on MySQL, indexed by InvoiceId.
    /// </summary>
    private static async Task EnsureInvoicePaymentSchedulesTableAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (!db.Database.IsMySql() || await TableExistsAsync(db, "commercial_invoice_payment_schedules", cancellationToken))
        {
            return;
        }

        await db.Database.ExecuteSqlRawAsync(
            "CREATE TABLE `commercial_invoice_payment_schedules` (\n" +
            "  `Id` char(36) NOT NULL,\n" +
            "  `InvoiceId` char(36) NOT NULL,\n" +
            "  `LineNo` int NOT NULL,\n" +
            "  `DueDate` datetime(6) NOT NULL,\n" +
            "  `Amount` decimal(18,4) NOT NULL,\n" +
            "  `Notes` varchar(240) NULL,\n" +
            "  PRIMARY KEY (`Id`),\n" +
            "  KEY `IX_invoice_schedules_invoice` (`InvoiceId`)\n" +
            ") ENGINE=InnoDB",
            cancellationToken);
    }

    // Account codes on parties/products, cash book opening balances, navigation pin folders,
    // two-factor sign-in and supplier order status. All additive and idempotent.
    private static async Task EnsureCompletionRunColumnsAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        // Runs last so every target table that exists by now can receive its column.
        if (!db.Database.IsMySql())
        {
            return;
        }

        (string Table, string Column, string Definition)[] columns =
        [
            ("parties", "ReceivableAccountCode", "varchar(64) NULL"),
            ("parties", "PayableAccountCode", "varchar(64) NULL"),
            ("products", "IncomeAccountCode", "varchar(64) NULL"),
            ("products", "ExpenseAccountCode", "varchar(64) NULL"),
            ("cash_books", "OpeningBalance", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("navigation_pins", "Folder", "varchar(80) NULL"),
            ("users", "MfaEnabled", "tinyint(1) NOT NULL DEFAULT 0"),
            ("users", "MfaSecret", "varchar(64) NULL"),
            ("commercial_orders", "SupplierStatus", "varchar(16) NULL"),
        ];

        // Missing tables are skipped. For example, if users does not exist, both of its entries
        // are passed over and the remaining entries still run.
        foreach (var (table, column, definition) in columns)
        {
            if (!await TableExistsAsync(db, table, cancellationToken))
            {
                continue;
            }

            await AddColumnIfMissingAsync(db, table, column, definition, cancellationToken);
        }
    }

    /// <summary>
    /// Adds one column on MySQL when the current schema's table lacks it. It is only called from
    /// MySQL-guarded code, because both the catalog query and the backquoted ALTER are MySQL
    /// syntax.
    /// </summary>
    private static async Task AddColumnIfMissingAsync(
        LanreRenDbContext db,
        string table,
        string column,
        string definition,
        CancellationToken cancellationToken)
    {
        // Opens the shared connection if needed and leaves it open, like the other probes.
        DbConnection connection = db.Database.GetDbConnection();
        if (connection.State != System.Data.ConnectionState.Open)
        {
            await connection.OpenAsync(cancellationToken);
        }

        await using DbCommand check = connection.CreateCommand();
        // DATABASE() limits the check to the connection's current schema, so a table of the same
        // name in another schema does not count.
        check.CommandText = "SELECT COUNT(1) FROM information_schema.columns WHERE table_schema = DATABASE() AND table_name = @table AND column_name = @column";
        DbParameter tableParameter = check.CreateParameter();
        tableParameter.ParameterName = "@table";
        tableParameter.Value = table;
        check.Parameters.Add(tableParameter);
        DbParameter columnParameter = check.CreateParameter();
        columnParameter.ParameterName = "@column";
        columnParameter.Value = column;
        check.Parameters.Add(columnParameter);
        // Convert.ToInt64 accepts whatever numeric type the provider returns for COUNT. A count of
        // 1 or more means the column exists, and nothing further runs.
        if (Convert.ToInt64(await check.ExecuteScalarAsync(cancellationToken)) > 0)
        {
            return;
        }

        // The table, column and definition are inserted into the SQL text, not bound as
        // parameters. For example, ("roles", "Code", "varchar(64) NOT NULL DEFAULT ''") gives
        // ALTER TABLE `roles` ADD COLUMN `Code` varchar(64) NOT NULL DEFAULT ''.
        await db.Database.ExecuteSqlRawAsync($"ALTER TABLE `{table}` ADD COLUMN `{column}` {definition}", cancellationToken);
    }

    // Lets SchemaUpgrader reuse the table-existence probe.
    internal static Task<bool> TableExistsForUpgradeAsync(LanreRenDbContext db, string table, CancellationToken cancellationToken)
        => TableExistsAsync(db, table, cancellationToken);

    /// <summary>
    /// Adds the column when the table lacks it, for the vertical bootstraps. The definition is
    /// pasted raw into the ALTER, so callers pass fixed literals valid for the target engine.
    /// </summary>
    public static async Task EnsureColumnAsync(
        LanreRenDbContext db,
        string table,
        string column,
        string definition,
        CancellationToken cancellationToken = default)
    {
        // Probes through the provider-aware ColumnExistsAsync, so this works on SQL Anywhere,
        // SQLite, MySQL and other providers, unlike AddColumnIfMissingAsync.
        if (await ColumnExistsAsync(db, table, column, cancellationToken))
        {
            return;
        }

        // MySQL takes the backquoted ADD COLUMN form; SQL Anywhere, SQLite and the rest take the
        // double-quoted plain ADD form, as SchemaUpgrader does.
        var sql = db.Database.IsMySql() && !SqlAnywhereSession.Enabled
            ? $"ALTER TABLE `{table}` ADD COLUMN `{column}` {definition}"
            : $"ALTER TABLE \"{table}\" ADD \"{column}\" {definition}";
        // For example, table "orders", column "Note" and definition "varchar(80) NULL" on MySQL
        // give ALTER TABLE `orders` ADD COLUMN `Note` varchar(80) NULL. On SQLite they give ALTER
        // TABLE "orders" ADD "Note" varchar(80) NULL.
        await db.Database.ExecuteSqlRawAsync(sql, cancellationToken);
    }

    // Lets the vertical bootstraps reuse the column-existence probe.
    public static Task<bool> ColumnExistsForBootstrapAsync(LanreRenDbContext db, string table, string column, CancellationToken cancellationToken = default)
        => ColumnExistsAsync(db, table, column, cancellationToken);

    /// <summary>
    /// Returns whether the table has a column of this name. Like TableExistsAsync, a failed probe
    /// is passed on to the caller rather than read as "absent".
    /// </summary>
    private static async Task<bool> ColumnExistsAsync(LanreRenDbContext db, string table, string column, CancellationToken cancellationToken)
    {
        // Shares and leaves open the context's connection, like TableExistsAsync.
        DbConnection connection = db.Database.GetDbConnection();
        if (connection.State != System.Data.ConnectionState.Open)
        {
            await connection.OpenAsync(cancellationToken);
        }

        await using DbCommand command = connection.CreateCommand();
        // SQL Anywhere is checked first, so an enabled session takes this branch whatever provider
        // the context reports.
        if (SqlAnywhereSession.Enabled)
        {
            // Positional "?" markers: table first, then column.
            command.CommandText = "SELECT COUNT(1) FROM SYS.SYSTABLE t JOIN SYS.SYSCOLUMN c ON c.table_id = t.table_id " +
                "WHERE UPPER(t.table_name) = UPPER(?) AND UPPER(c.column_name) = UPPER(?)";
            // Both parameters are named "?", so binding goes by position. Swapping these two calls
            // would compare the table name against columns.
            AddParameter(command, "?", table);
            AddParameter(command, "?", column);
        }
        else if (db.Database.IsSqlite())
        {
            command.CommandText = "SELECT COUNT(1) FROM pragma_table_info($table) WHERE name = $column";
            AddParameter(command, "$table", table);
            AddParameter(command, "$column", column);
        }
        else if (db.Database.IsMySql())
        {
            // Limited to the current schema, matching AddColumnIfMissingAsync.
            command.CommandText = "SELECT COUNT(1) FROM information_schema.columns WHERE table_schema = DATABASE() AND table_name = @table AND column_name = @column";
            AddParameter(command, "@table", table);
            AddParameter(command, "@column", column);
        }
        else
        {
            // Fallback for other providers. With no schema filter, a same-named table in any
            // visible schema counts as a match.
            command.CommandText = "SELECT COUNT(1) FROM information_schema.columns WHERE table_name = @table AND column_name = @column";
            AddParameter(command, "@table", table);
            AddParameter(command, "@column", column);
        }

        // A NULL scalar converts to 0 and reads as absent, while a failed query throws to the
        // caller.
        object? result = await command.ExecuteScalarAsync(cancellationToken);
        return Convert.ToInt64(result) > 0;
    }

    /// <summary>
    /// Shared parameter builder for ColumnExistsAsync. The name format must match the placeholder
    /// style of the command text it is used with.
    /// </summary>
    private static void AddParameter(DbCommand command, string name, object value)
    {
        DbParameter parameter = command.CreateParameter();
        parameter.ParameterName = name;
        parameter.Value = value;
        command.Parameters.Add(parameter);
    }

    /// <summary>
    /// Same four-way dialect choice as ColumnExistsAsync, returning whether a table of that name
    /// exists.
    /// </summary>
    private static async Task<bool> TableExistsAsync(LanreRenDbContext db, string table, CancellationToken cancellationToken)
    {
        // Any failure while probing is passed on to the caller rather than read as a missing table.
        // As in AddColumnIfMissingAsync, an opened connection stays open for later EF
        // commands.
        DbConnection connection = db.Database.GetDbConnection();
        // Opening the connection here is what makes the close before the SQLite delete in
        // EnsureCurrentSchemaAsync necessary.
        if (connection.State != System.Data.ConnectionState.Open)
        {
            await connection.OpenAsync(cancellationToken);
        }

        await using DbCommand command = connection.CreateCommand();
        if (SqlAnywhereSession.Enabled)
        {
            // Restricted to base tables, and compared in upper case so that case differences in
            // the name still match.
            command.CommandText = "SELECT COUNT(1) FROM SYS.SYSTABLE WHERE table_type = 'BASE' AND UPPER(table_name) = UPPER(?)";
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = "?";
            parameter.Value = table;
            command.Parameters.Add(parameter);
        }
        else if (db.Database.IsSqlite())
        {
            // Matches only entries of type table, so a view with the same name is not counted.
            command.CommandText = "SELECT COUNT(1) FROM sqlite_master WHERE type='table' AND name=$name";
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = "$name";
            parameter.Value = table;
            command.Parameters.Add(parameter);
        }
        else if (db.Database.IsMySql())
        {
            // Limited to the current schema, like the MySQL column probes.
            command.CommandText = "SELECT COUNT(1) FROM information_schema.tables WHERE table_schema = DATABASE() AND table_name = @name";
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = "@name";
            parameter.Value = table;
            command.Parameters.Add(parameter);
        }
        else
        {
            // No schema filter, so a same-named table in any visible schema makes this return
            // true.
            command.CommandText = "SELECT COUNT(1) FROM information_schema.tables WHERE table_name = @name";
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = "@name";
            parameter.Value = table;
            command.Parameters.Add(parameter);
        }

        // Any count of 1 or more returns true. A NULL result converts to 0 and returns false.
        object? result = await command.ExecuteScalarAsync(cancellationToken);
        return Convert.ToInt64(result) > 0;
    }
}
