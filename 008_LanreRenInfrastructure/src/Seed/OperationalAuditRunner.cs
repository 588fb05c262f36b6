/*
 * Gathers one company's invoices, payments, journal lines, stock ledger rows, accounts and related
 * master data, and hands them to OperationalAuditEngine to produce an audit report. RunAsync first
 * builds a read-only ReportSnapshot through LoadSnapshotAsync. It then builds an
 * OperationalAuditContext of counts, balances and reconciliation samples through
 * BuildContextAsync, and passes both to the engine. RunAndWriteReportAsync wraps RunAsync and
 * writes the engine's Markdown rendering to a file. Queries are scoped to the company id, directly
 * or through ids already loaded for it, and each is awaited before the next starts.
 */
using LanreRen.Core.Commercial;
using LanreRen.Core.Inventory;
using LanreRen.Core.Quality;
using LanreRen.Core.Reporting;
using Microsoft.EntityFrameworkCore;
using LanreRen.Infrastructure.Persistence;

namespace LanreRen.Infrastructure.Seed;

/// <summary>
/// Holds no state, so each call reloads everything from the context it is given.
/// </summary>
public static class OperationalAuditRunner
{
    /// <summary>
    /// The snapshot and the context are loaded independently, and the engine receives both as they
    /// are.
    /// </summary>
    public static async Task<OperationalAuditReport> RunAsync(LanreRenDbContext db, Guid companyId, CancellationToken ct = default)
    {
        var snapshot = await LoadSnapshotAsync(db, companyId, ct);
        var audit = await BuildContextAsync(db, companyId, ct);
        return OperationalAuditEngine.Run(companyId, snapshot, audit);
    }

    public static async Task<OperationalAuditReport> RunAndWriteReportAsync(
        LanreRenDbContext db,
        Guid companyId,
        string reportPath,
        CancellationToken ct = default)
    {
        var report = await RunAsync(db, companyId, ct);
        // For a bare file name the directory part is empty, so nothing is created and the file is
        // written relative to the current directory.
        var directory = Path.GetDirectoryName(reportPath);
        if (!string.IsNullOrWhiteSpace(directory))
            Directory.CreateDirectory(directory);
        // Renders the report already computed, so the file and the returned object describe the
        // same run; an existing file at the path is overwritten.
        await File.WriteAllTextAsync(reportPath, OperationalAuditEngine.ToMarkdown(report), ct);
        return report;
    }

    /// <summary>
    /// Projects each entity set into the engine's Report records and resolves party and product
    /// names in memory rather than through joins.
    /// </summary>
    private static async Task<ReportSnapshot> LoadSnapshotAsync(LanreRenDbContext db, Guid companyId, CancellationToken ct)
    {
        // Lines are included because each invoice's lines are copied into ReportInvoiceLine
        // records below.
        var invoices = await db.Invoices
            .Include(i => i.Lines)
            .AsNoTracking()
            .Where(i => i.CompanyId == companyId)
            .ToListAsync(ct);

        var payments = await db.Payments.AsNoTracking()
            .Where(p => p.CompanyId == companyId)
            .ToListAsync(ct);

        // Party ids come from both invoices and payments and are deduplicated, so a single query
        // loads every referenced party.
        var partyIds = invoices.Select(i => i.PartyId)
            .Concat(payments.Select(p => p.PartyId))
            .Distinct()
            .ToList();

        Dictionary<Guid, Core.Crm.Party> parties;
        // When nothing references a party, the Contains query is skipped and an empty lookup is
        // used instead.
        if (partyIds.Count == 0)
        {
            parties = new Dictionary<Guid, Core.Crm.Party>();
        }
        else
        {
            parties = await db.Parties.AsNoTracking()
                .Where(p => partyIds.Contains(p.Id))
                .ToDictionaryAsync(p => p.Id, ct);
        }

        var reportInvoices = invoices.Select(i =>
        {
            // If the party is missing, pt stays null and the name falls back to BillToName, then
            // to a dash if that is null too.
            parties.TryGetValue(i.PartyId, out var pt);
            // The outstanding amount comes from PaymentAllocator.OutstandingOf on the loaded
            // invoice, and a null line description becomes an empty string.
            return new ReportInvoice(
                i.Id,
                i.Number,
                i.Direction,
                i.InvoiceType,
                i.State,
                i.PartyId,
                pt != null ? pt.Name : i.BillToName ?? "—",
                i.InvoiceDate,
                i.DueDate,
                i.Total,
                i.TaxAmount,
                Core.Commercial.PaymentAllocator.OutstandingOf(i),
                i.Currency,
                i.Lines.Select(l => new ReportInvoiceLine(
                    l.ProductId, l.Description ?? "", l.Quantity, l.LineAmount, l.TaxAmount)).ToList());
        }).ToList();

        var journalEntries = await db.JournalEntries.Include(j => j.Lines).AsNoTracking()
            .Where(j => j.CompanyId == companyId)
            .ToListAsync(ct);

        // Flattens entries into one row per journal line, repeating the entry's id, number,
        // posting time and memo on each row; an entry with no lines adds nothing.
        var reportJournal = journalEntries
            .SelectMany(j => j.Lines.Select(l => new ReportJournalLine(
                j.Id, j.Number, j.PostedAt, j.Memo,
                l.AccountCode, l.Debit, l.Credit)))
            .ToList();

        // Keyed by product id so that stock rows can look up names below.
        var products = await db.Products.AsNoTracking()
            .Where(p => p.CompanyId == companyId)
            .ToDictionaryAsync(p => p.Id, ct);

        var stockLedger = await db.StockLedger.AsNoTracking()
            .Where(s => s.CompanyId == companyId)
            .ToListAsync(ct);

        var reportStock = stockLedger.Select(s =>
        {
            // A ledger row whose product is not found is named by the id's string form.
            products.TryGetValue(s.ProductId, out var prod);
            return new ReportStockLine(
                s.ProductId, prod != null ? prod.Name : s.ProductId.ToString(),
                s.WarehouseId, s.Quantity, s.Reason, s.OccurredAt, s.SourceId);
        }).ToList();

        // The projection runs in the query; LocalName is preferred unless it is null, empty or
        // whitespace, in which case Name is used.
        var accounts = await db.Accounts.AsNoTracking()
            .Where(a => a.CompanyId == companyId)
            .Select(a => new ReportAccount(
                a.Code,
                a.LocalCode,
                a.Type,
                string.IsNullOrWhiteSpace(a.LocalName) ? a.Name : a.LocalName))
            .ToListAsync(ct);

        // Each payment becomes a ReportPayment that carries the party id rather than a resolved
        // name.
        var reportPayments = payments.Select(p =>
        {
            parties.TryGetValue(p.PartyId, out var pt);
            return new ReportPayment(
                p.Id, p.Number, p.Direction, p.State,
                p.PartyId,
                p.Amount, p.Currency, p.PaidAt);
        }).ToList();

        // All five collections of the snapshot are filled.
        return new ReportSnapshot(
            reportInvoices, reportJournal, reportStock, accounts, reportPayments);
    }

    /// <summary>
    /// Computes the figures the engine receives alongside the snapshot: master-data counts, posted
    /// documents without journals, unallocated payments, account 1300 and stock ledger values with
    /// their opening parts, reconciliation samples, and certificate and project checks.
    /// </summary>
    private static async Task<OperationalAuditContext> BuildContextAsync(LanreRenDbContext db, Guid companyId, CancellationToken ct)
    {
        var customerCount = await db.Parties.CountAsync(p => p.CompanyId == companyId && p.IsCustomer, ct);
        var supplierCount = await db.Parties.CountAsync(p => p.CompanyId == companyId && p.IsSupplier, ct);
        var itemCount = await db.Products.CountAsync(p => p.CompanyId == companyId, ct);
        // Invoices whose Number starts with YD- are counted as year-demo documents; the same
        // prefix scopes the reconciliation samples.
        var yearDemoCount = await db.Invoices.CountAsync(i => i.CompanyId == companyId && i.Number.StartsWith("YD-"), ct);
        // Direction and State are matched as exact strings, so other spellings or cases fall
        // outside these counts.
        var postedSalesNoJou = await db.Invoices.CountAsync(i =>
            i.CompanyId == companyId && i.Direction == "Sales" && i.State == "Posted" && i.JournalEntryId == null, ct);
        var postedPurchaseNoJou = await db.Invoices.CountAsync(i =>
            i.CompanyId == companyId && i.Direction == "Purchase" && i.State == "Posted" && i.JournalEntryId == null, ct);
        var postedPayNoJou = await db.Payments.CountAsync(p =>
            p.CompanyId == companyId && p.State == "Posted" && p.JournalEntryId == null, ct);

        var postedPurchaseCount = await db.Invoices.CountAsync(i =>
            i.CompanyId == companyId && i.Direction == "Purchase" && i.State == "Posted", ct);

        // Allocations are included so that each posted payment's allocated sum can be compared in
        // memory.
        var payments = await db.Payments
            .AsNoTracking()
            .Include(p => p.Allocations)
            .Where(p => p.CompanyId == companyId && p.State == "Posted")
            .ToListAsync(ct);

        // A payment counts when its allocations fall short of its amount by more than 0.01. For an
        // amount of 100.00, allocations of 99.995 are not counted but 99.98 are, and no
        // allocations sum to zero.
        var unallocated = payments.Count(p =>
            p.Allocations.Sum(a => a.Amount) < p.Amount - 0.01m);

        var customerSamples = await BuildCustomerReconciliationAsync(db, companyId, ct);
        var supplierSamples = await BuildSupplierReconciliationAsync(db, companyId, ct);
        var stockSamples = await BuildStockReconciliationAsync(db, companyId, ct);

        // Journal ids are loaded first so that the line query can be skipped when the company has
        // no entries.
        var journalIds = await db.JournalEntries.AsNoTracking()
            .Where(j => j.CompanyId == companyId)
            .Select(j => j.Id)
            .ToListAsync(ct);

        // Keeps only lines on account code 1300 and joins each back to its entry for the entry
        // number; rows become tuples after they are materialised.
        var invLines = journalIds.Count == 0
            ? new List<(decimal Debit, decimal Credit, string Number)>()
            : (await db.JournalLines.AsNoTracking()
                .Where(l => journalIds.Contains(l.JournalEntryId) && l.AccountCode == "1300")
                .Join(
                    db.JournalEntries.AsNoTracking(),
                    l => l.JournalEntryId,
                    j => j.Id,
                    (l, j) => new { l.Debit, l.Credit, j.Number })
                .ToListAsync(ct))
                .Select(x => (x.Debit, x.Credit, x.Number))
                .ToList();

        // Balance is debit minus credit over those lines, and the part from the entry numbered
        // YD-OB-OPEN is the opening figure. Lines of 500/0 on that entry and 200/50 elsewhere give
        // a balance of 650 and an opening of 500, so the movement is 150.
        var glBalance = invLines.Sum(l => l.Debit - l.Credit);
        var openingGl = invLines
            .Where(l => string.Equals(l.Number, "YD-OB-OPEN", StringComparison.OrdinalIgnoreCase))
            .Sum(l => l.Debit - l.Credit);

        var productCosts = await db.Products.AsNoTracking()
            .Where(p => p.CompanyId == companyId)
            .ToDictionaryAsync(p => p.Id, p => p.Cost, ct);

        var stockLedger = await db.StockLedger.AsNoTracking()
            .Where(s => s.CompanyId == companyId)
            .ToListAsync(ct);

        // Values a ledger row at quantity times the product's cost, and rows for unknown products
        // are worth zero; quantity -3 at cost 12.50 gives -37.50.
        decimal Val(StockLedgerEntry r) =>
            productCosts.TryGetValue(r.ProductId, out var c) ? r.Quantity * c : 0m;

        var stockLedgerValue = stockLedger.Sum(Val);
        // Rows whose Reason is Opening, in any case, make up the opening value.
        var openingStockValue = stockLedger
            .Where(r => string.Equals(r.Reason, "Opening", StringComparison.OrdinalIgnoreCase))
            .Sum(Val);

        // FirstAsync throws when no company has this id, so the audit stops here rather than
        // running without an industry code.
        var company = await db.Companies.AsNoTracking().FirstAsync(c => c.Id == companyId, ct);
        var isConstruction = Core.Masters.ConstructionOps.IsConstructionActivity(company.IndustryCode);

        // A posted invoice counts as a certificate if it has certified work above zero or a
        // non-blank certificate number, whatever its direction.
        var certificates = await db.Invoices.AsNoTracking()
            .Where(i => i.CompanyId == companyId
                && i.State == "Posted"
                && (i.WorkCertified > 0 || !string.IsNullOrWhiteSpace(i.CertificateNumber)))
            .ToListAsync(ct);

        var certsNoJou = certificates.Count(i => i.JournalEntryId == null);
        var retentionTracked = certificates.Any(i => i.RetentionWithheld > 0);
        var yearDemoCertificates = certificates.Count(i => i.Number.StartsWith("YD-"));

        var projects = await db.Projects.AsNoTracking()
            .Where(p => p.CompanyId == companyId)
            .ToListAsync(ct);

        // Groups work-breakdown nodes with positive quantity by project; the group count becomes
        // ProjectsWithBoq and the summed counts become BoqLineCount.
        var boqCounts = await db.ProjectWbsNodes.AsNoTracking()
            .Where(w => w.CompanyId == companyId && w.Quantity > 0m)
            .GroupBy(w => w.ProjectId)
            .Select(g => new { g.Key, Count = g.Count() })
            .ToListAsync(ct);

        // The contract falls back to the revised budget when ContractValue is not positive, and
        // projects with neither above zero are skipped. A project is over-billed when sales
        // certificates whose Project equals its Code exceed the contract by more than 0.05;
        // against 1000, a certified 1000.04 passes but 1000.06 counts.
        var overBilled = 0;
        foreach (var proj in projects)
        {
            var contract = proj.ContractValue > 0 ? proj.ContractValue : proj.RevisedBudget;
            if (contract <= 0)
                continue;
            var certified = certificates
                .Where(i => i.Project == proj.Code && i.Direction == "Sales")
                .Sum(i => i.WorkCertified);
            if (certified > contract + 0.05m)
                overBilled++;
        }

        // Movement figures are derived here as totals minus their opening parts.
        return new OperationalAuditContext
        {
            CustomerCount = customerCount,
            SupplierCount = supplierCount,
            ItemCount = itemCount,
            YearDemoDocumentCount = yearDemoCount,
            PostedSalesWithoutJournal = postedSalesNoJou,
            PostedPurchasesWithoutJournal = postedPurchaseNoJou,
            PostedPaymentsWithoutJournal = postedPayNoJou,
            PostedPurchaseCount = postedPurchaseCount,
            UnallocatedPayments = unallocated,
            GlInventoryBalance = glBalance,
            GlInventoryMovement = glBalance - openingGl,
            StockLedgerValue = stockLedgerValue,
            OpeningStockValue = openingStockValue,
            StockLedgerMovementValue = stockLedgerValue - openingStockValue,
            OpeningInventoryGl = openingGl,
            CustomerReconciliationSamples = customerSamples,
            SupplierReconciliationSamples = supplierSamples,
            StockReconciliationSamples = stockSamples,
            CertificatesWithoutJournal = certsNoJou,
            OverBilledProjects = overBilled,
            ProjectsWithBoq = boqCounts.Count,
            BoqLineCount = boqCounts.Sum(x => x.Count),
            RetentionTracked = retentionTracked,
            YearDemoCertificateCount = yearDemoCertificates,
            IsConstructionCompany = isConstruction,
            IndustryCode = company.IndustryCode,
        };
    }

    /// <summary>
    /// Takes the first eight customers by Code and totals subledger, allocations and outstanding
    /// for each customer that has qualifying invoices; GlBalance and StatementOutstanding are
    /// passed as zero.
    /// </summary>
    private static async Task<List<CustomerReconciliationSample>> BuildCustomerReconciliationAsync(
        LanreRenDbContext db, Guid companyId, CancellationToken ct)
    {
        // Sample customers; when year-demo documents exist, only those are reconciled
        var customers = await db.Parties.AsNoTracking()
            .Where(p => p.CompanyId == companyId && p.IsCustomer)
            .OrderBy(p => p.Code)
            .Take(8)
            .ToListAsync(ct);

        var samples = new List<CustomerReconciliationSample>();
        // Evaluated once for the whole company, so a customer without YD- invoices yields no
        // sample whenever any other invoice carries that prefix.
        var yearScoped = await db.Invoices.AnyAsync(i =>
            i.CompanyId == companyId && i.Number.StartsWith("YD-"), ct);

        foreach (var party in customers)
        {
            var invoices = await db.Invoices.AsNoTracking()
                .Where(i => i.CompanyId == companyId && i.PartyId == party.Id
                    && i.Direction == "Sales" && i.State == "Posted")
                .Where(i => !yearScoped || i.Number.StartsWith("YD-"))
                .ToListAsync(ct);

            // Customers without qualifying invoices are skipped, so the list can hold fewer than
            // eight samples.
            if (invoices.Count == 0)
                continue;

            var invoiceIds = invoices.Select(i => i.Id).ToList();
            // Allocation amounts are pulled into memory and summed there, and an empty result sums
            // to zero.
            var allocated = (await db.PaymentAllocations.AsNoTracking()
                .Where(a => invoiceIds.Contains(a.InvoiceId))
                .Select(a => a.Amount)
                .ToListAsync(ct)).Sum();
            // Credit notes subtract their basis, so an invoice of 500 and a credit note of 120
            // give 380. Calculated outstanding adds each OutstandingOf result as returned, with no
            // sign change.
            var subledger = invoices.Sum(i => IsCreditNote(i) ? -InvoiceBasis(i) : InvoiceBasis(i));
            var calculated = invoices.Sum(i => PaymentAllocator.OutstandingOf(i));

            // A party with an empty code is labelled by its name.
            samples.Add(new CustomerReconciliationSample(
                party.Code.Length > 0 ? party.Code : party.Name,
                GlBalance: 0m,
                SubledgerBalance: subledger,
                AllocatedPayments: allocated,
                StatementOutstanding: 0m,
                CalculatedOutstanding: calculated));
        }

        return samples;
    }

    /// <summary>
    /// Follows the customer routine for posted purchase invoices of the first eight suppliers by
    /// Code; allocations go into AllocatedDebits, and AllocatedPayments is zero.
    /// </summary>
    private static async Task<List<SupplierReconciliationSample>> BuildSupplierReconciliationAsync(
        LanreRenDbContext db, Guid companyId, CancellationToken ct)
    {
        var suppliers = await db.Parties.AsNoTracking()
            .Where(p => p.CompanyId == companyId && p.IsSupplier)
            .OrderBy(p => p.Code)
            .Take(8)
            .ToListAsync(ct);

        var samples = new List<SupplierReconciliationSample>();
        var yearScoped = await db.Invoices.AnyAsync(i =>
            i.CompanyId == companyId && i.Number.StartsWith("YD-"), ct);

        foreach (var party in suppliers)
        {
            var purchases = await db.Invoices.AsNoTracking()
                .Where(i => i.CompanyId == companyId && i.PartyId == party.Id
                    && i.Direction == "Purchase" && i.State == "Posted")
                .Where(i => !yearScoped || i.Number.StartsWith("YD-"))
                .ToListAsync(ct);

            if (purchases.Count == 0)
                continue;

            var invoiceIds = purchases.Select(i => i.Id).ToList();
            var allocated = (await db.PaymentAllocations.AsNoTracking()
                .Where(a => invoiceIds.Contains(a.InvoiceId))
                .Select(a => a.Amount)
                .ToListAsync(ct)).Sum();
            // Types containing either Return or Credit reduce the supplier subledger.
            var subledger = purchases.Sum(i => IsReturnNote(i) ? -InvoiceBasis(i) : InvoiceBasis(i));
            var calculated = purchases.Sum(i => PaymentAllocator.OutstandingOf(i));

            samples.Add(new SupplierReconciliationSample(
                party.Code.Length > 0 ? party.Code : party.Name,
                GlBalance: 0m,
                SubledgerBalance: subledger,
                AllocatedPayments: 0m,
                AllocatedDebits: allocated,
                CalculatedOutstanding: calculated));
        }

        return samples;
    }

    private static async Task<List<StockReconciliationSample>> BuildStockReconciliationAsync(
        LanreRenDbContext db, Guid companyId, CancellationToken ct)
    {
        // Samples at most fifteen stock-type products ordered by Code, each paired below with the
        // first two warehouses the query returns.
        var products = await db.Products.AsNoTracking()
            .Where(p => p.CompanyId == companyId && p.Type == "Stock")
            .OrderBy(p => p.Code)
            .Take(15)
            .ToListAsync(ct);

        var warehouses = await db.Warehouses.AsNoTracking()
            .Where(w => w.CompanyId == companyId)
            .ToListAsync(ct);

        // With no warehouse or no stock product there are no pairs, so an empty list is returned
        // before the ledger is loaded.
        if (warehouses.Count == 0 || products.Count == 0)
            return [];

        // Ledger rows and posted entries are loaded whole once and filtered in memory for each
        // product and warehouse pair.
        var ledger = await db.StockLedger.AsNoTracking()
            .Where(s => s.CompanyId == companyId)
            .ToListAsync(ct);

        var entries = await db.StockEntries.AsNoTracking()
            .Include(e => e.Lines)
            .Where(e => e.CompanyId == companyId && e.State == "Posted")
            .ToListAsync(ct);

        var samples = new List<StockReconciliationSample>();
        foreach (var product in products)
        {
            foreach (var wh in warehouses.Take(2))
            {
                var ledgerTotal = ledger
                    .Where(l => l.ProductId == product.Id && l.WarehouseId == wh.Id)
                    .Sum(l => l.Quantity);

                var openingLedger = ledger
                    .Where(l => l.ProductId == product.Id && l.WarehouseId == wh.Id
                        && string.Equals(l.Reason, "Opening", StringComparison.OrdinalIgnoreCase))
                    .Sum(l => l.Quantity);

                // Rebuilds quantity from posted entries: issues and outgoing transfers subtract,
                // while receipts, incoming transfers and adjustments add with their stored sign.
                // Arms are tried in order, so a transfer from and to the same warehouse matches
                // only the outgoing arm. A receipt of 10, an issue of 4 and a transfer out of 3
                // give 3.
                var entryTotal = entries.Sum(entry => entry.Kind switch
                {
                    "Issue" when entry.WarehouseId == wh.Id => -entry.Lines
                        .Where(l => l.ProductId == product.Id)
                        .Sum(l => l.Quantity),
                    "Receipt" when entry.WarehouseId == wh.Id => entry.Lines
                        .Where(l => l.ProductId == product.Id)
                        .Sum(l => l.Quantity),
                    "Transfer" when entry.WarehouseId == wh.Id => -entry.Lines
                        .Where(l => l.ProductId == product.Id)
                        .Sum(l => l.Quantity),
                    "Transfer" when entry.ToWarehouseId == wh.Id => entry.Lines
                        .Where(l => l.ProductId == product.Id)
                        .Sum(l => l.Quantity),
                    "Adjust" when entry.WarehouseId == wh.Id => entry.Lines
                        .Where(l => l.ProductId == product.Id)
                        .Sum(l => l.Quantity),
                    _ => 0m,
                });

                // Expected is the opening ledger quantity plus entry movement; an opening of 5
                // plus movement of 3 gives 8.
                var expected = openingLedger + entryTotal;
                // A pair whose ledger total is within 0.0001 of zero gets no sample, even when the
                // entries give a nonzero expected quantity.
                if (Math.Abs(ledgerTotal) > 0.0001m)
                {
                    samples.Add(new StockReconciliationSample(
                        product.Code,
                        wh.Code,
                        expected,
                        ledgerTotal));
                }
            }
        }

        return samples;
    }

    /// <summary>
    /// Uses the rounded total when it is positive; a zero or negative rounded total falls back to
    /// Total.
    /// </summary>
    private static decimal InvoiceBasis(Core.Commercial.CommercialInvoice invoice) =>
        invoice.RoundedTotal > 0 ? invoice.RoundedTotal : invoice.Total;

    /// <summary>
    /// Matches any invoice type that contains Credit, in any case.
    /// </summary>
    private static bool IsCreditNote(Core.Commercial.CommercialInvoice invoice) =>
        invoice.InvoiceType.Contains("Credit", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Matches types containing Return or Credit, in any case.
    /// </summary>
    private static bool IsReturnNote(Core.Commercial.CommercialInvoice invoice) =>
        invoice.InvoiceType.Contains("Return", StringComparison.OrdinalIgnoreCase)
        || invoice.InvoiceType.Contains("Credit", StringComparison.OrdinalIgnoreCase);
}
