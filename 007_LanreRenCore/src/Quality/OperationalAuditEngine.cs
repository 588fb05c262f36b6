/*
 * Runs a fixed set of burn-in checks over a company's ledger data and turns the results into a
 * Markdown report. Run calls the seven Run* groups in a set order and gathers their AuditRecord
 * lists into one OperationalAuditReport stamped with the current UTC time. The accounting, report,
 * subledger and inventory groups read the ReportSnapshot, mostly through ReportEngine reports
 * built from ReportCatalog definitions with a default ReportQuery. The other groups read only the
 * precomputed counts and samples in OperationalAuditContext, which the caller must fill before
 * calling. ToMarkdown formats a finished report and does not run any check itself.
 */
using LanreRen.Core.Reporting;

namespace LanreRen.Core.Quality;

using System.Text;

/// <summary>Burn-in and audit checks across GL, subledgers, integration, and demo/reports.</summary>
public static class OperationalAuditEngine
{
    public static OperationalAuditReport Run(Guid companyId, ReportSnapshot snapshot, OperationalAuditContext context)
    {
        // Records keep the order in which the groups run, accounting first and contracting last;
        // ToMarkdown re-sorts them, so this order only matters to callers that read Records
        // directly.
        var records = new List<AuditRecord>();

        records.AddRange(RunAccountingAudits(snapshot));
        records.AddRange(RunFinancialReports(snapshot));
        records.AddRange(RunSubledgerAudits(snapshot, context));
        records.AddRange(RunInventoryAudits(snapshot, context));
        records.AddRange(RunIntegrationAudits(context));
        records.AddRange(RunMasterDataAudits(context));
        records.AddRange(RunContractingAudits(context));

        return new OperationalAuditReport(DateTimeOffset.UtcNow, companyId, records);
    }

    public static IReadOnlyList<AuditRecord> RunAccountingAudits(ReportSnapshot snapshot)
    {
        var list = new List<AuditRecord>();
        // The trial balance is built with a default query, so it covers whatever the snapshot
        // holds, with no filter applied.
        var tb = ReportEngine.Run(ReportCatalog.Get("trial-balance"), snapshot, new ReportQuery());
        // GetValueOrDefault yields 0 for a missing total, so a report that has neither key gives 0
        // against 0 and passes.
        var debit = tb.Totals.GetValueOrDefault("debit");
        var credit = tb.Totals.GetValueOrDefault("credit");
        // The tolerance absorbs rounding: Debit=1000.00 and Credit=999.99 differ by 0.01 and pass,
        // while a gap of 0.02 or more fails as Critical.
        var tbBalanced = Math.Abs(debit - credit) < 0.02m;
        list.Add(new AuditRecord(
            "ACC-TB-001", "Accounting", "Trial Balance — Debit equals Credit",
            tbBalanced ? AuditStatus.Pass : AuditStatus.Fail,
            tbBalanced ? AuditSeverity.Low : AuditSeverity.Critical,
            "Total Debit = Total Credit",
            $"Debit={debit:0.##} Credit={credit:0.##}",
            tbBalanced ? null : "Trial balance is not balanced.",
            tbBalanced ? null : "Unbalanced journal postings or missing offset lines."));

        // Each journal is checked separately by grouping snapshot lines on JournalId, which adds
        // one record per journal, so the record count grows with the number of journals.
        foreach (var group in snapshot.Journals.GroupBy(j => j.JournalId))
        {
            var lines = group.ToList();
            var d = lines.Sum(l => l.Debit);
            var c = lines.Sum(l => l.Credit);
            var balanced = Math.Abs(d - c) < 0.02m;
            // The display number is taken from the first line of the group, and the record Id is
            // built from it rather than from JournalId.
            var number = lines[0].JournalNumber;
            // Unlike the trial balance record, this one passes no final text argument, so a
            // failing journal carries only its own message.
            list.Add(new AuditRecord(
                "ACC-JE-" + number, "Accounting", "Journal " + number + " balanced",
                balanced ? AuditStatus.Pass : AuditStatus.Fail,
                balanced ? AuditSeverity.Low : AuditSeverity.Critical,
                "Debit = Credit per journal",
                $"Debit={d:0.##} Credit={c:0.##}",
                balanced ? null : "Journal " + number + " is unbalanced."));
        }

        return list;
    }

    public static IReadOnlyList<AuditRecord> RunFinancialReports(ReportSnapshot snapshot)
    {
        var list = new List<AuditRecord>();
        var pl = ReportEngine.Run(ReportCatalog.Get("profit-loss"), snapshot, new ReportQuery());
        var bs = ReportEngine.Run(ReportCatalog.Get("balance-sheet"), snapshot, new ReportQuery());

        var income = pl.Totals.GetValueOrDefault("income");
        var expense = pl.Totals.GetValueOrDefault("expense");
        // The P&L passes if it returned any row or if income and expense are not both zero; an
        // empty report with zero totals fails.
        var plHasData = pl.Rows.Count > 0 || Math.Abs(income) + Math.Abs(expense) > 0;
        list.Add(new AuditRecord("RPT-PL-001", "Reports", "Profit & Loss report runs",
            plHasData ? AuditStatus.Pass : AuditStatus.Fail, AuditSeverity.Medium,
            "P&L rows or non-zero income/expense",
            $"Rows={pl.Rows.Count} Income={income:0.##} Expense={expense:0.##}"));

        list.Add(new AuditRecord("RPT-BS-001", "Reports", "Balance Sheet report runs",
            bs.Rows.Count > 0 ? AuditStatus.Pass : AuditStatus.Warning, AuditSeverity.Medium,
            "At least one BS row",
            $"Rows={bs.Rows.Count}"));

        // Rows are classified by the text of their first cell and valued by the amount in their
        // last cell; a missing cell or amount counts as 0.
        var assets = bs.Rows.Where(r => r.Cells.FirstOrDefault()?.Text?.Contains("Asset", StringComparison.OrdinalIgnoreCase) == true).Sum(r => r.Cells.LastOrDefault()?.Amount ?? 0);
        // Matching "Liabilit" catches both "Liability" and "Liabilities" labels, and a row
        // matching either word is summed once into the same total.
        var liabEq = bs.Rows.Where(r => (r.Cells.FirstOrDefault()?.Text ?? "").Contains("Liabilit", StringComparison.OrdinalIgnoreCase)
            || (r.Cells.FirstOrDefault()?.Text ?? "").Contains("Equity", StringComparison.OrdinalIgnoreCase))
            .Sum(r => r.Cells.LastOrDefault()?.Amount ?? 0);
        // The equation is checked only when both sides are positive, so a sheet with no asset or
        // no liability/equity rows adds no RPT-BS-002 record at all.
        if (assets > 0 && liabEq > 0)
        {
            // The tolerance is one whole unit: Assets=5000.40 against Liab+Eq=5000.00 passes,
            // while a gap of 1.00 or more gives a High Warning rather than a Fail.
            var bsOk = Math.Abs(assets - liabEq) < 1m;
            list.Add(new AuditRecord("RPT-BS-002", "Reports", "Balance Sheet — Assets ≈ Liabilities + Equity",
                bsOk ? AuditStatus.Pass : AuditStatus.Warning, AuditSeverity.High,
                "Assets = Liabilities + Equity (approx)",
                $"Assets={assets:0.##} Liab+Eq={liabEq:0.##}"));
        }

        return list;
    }

    public static IReadOnlyList<AuditRecord> RunSubledgerAudits(ReportSnapshot snapshot, OperationalAuditContext context)
    {
        var list = new List<AuditRecord>();
        // AR and AP presence checks only report party counts and the "outstanding" total; having
        // no rows yields a Warning, not a Fail.
        var ar = ReportEngine.Run(ReportCatalog.Get("ar"), snapshot, new ReportQuery());
        list.Add(new AuditRecord("AR-001", "Customers", "AR subledger report",
            ar.Rows.Count > 0 ? AuditStatus.Pass : AuditStatus.Warning, AuditSeverity.Medium,
            "Customer balances present",
            $"Parties={ar.Rows.Count} Outstanding={ar.Totals.GetValueOrDefault("outstanding"):0.##}"));

        var ap = ReportEngine.Run(ReportCatalog.Get("ap"), snapshot, new ReportQuery());
        list.Add(new AuditRecord("AP-001", "Suppliers", "AP subledger report",
            ap.Rows.Count > 0 ? AuditStatus.Pass : AuditStatus.Warning, AuditSeverity.Medium,
            "Supplier balances present",
            $"Parties={ap.Rows.Count} Outstanding={ap.Totals.GetValueOrDefault("outstanding"):0.##}"));

        // Only the first five customer samples are checked; any further samples in the context are
        // ignored.
        foreach (var sample in context.CustomerReconciliationSamples.Take(5))
        {
            // Rebuilds the closing balance from its movements, for example Opening 100 + Invoiced
            // 500 − Credits 50 − Receipts 300 = 250; a SystemBalance of 250.04 differs by 0.04 and
            // passes.
            var closing = sample.Opening + sample.Invoiced - sample.Credits - sample.Receipts;
            // The customer and supplier tolerance is 0.05, wider than the 0.02 used for journals.
            var ok = Math.Abs(closing - sample.SystemBalance) < 0.05m;
            list.Add(new AuditRecord(
                "AR-REC-" + sample.PartyCode, "Customers", "Customer reconciliation " + sample.PartyCode,
                ok ? AuditStatus.Pass : AuditStatus.Fail,
                ok ? AuditSeverity.Low : AuditSeverity.High,
                $"Closing={closing:0.##}", $"System={sample.SystemBalance:0.##}",
                ok ? null : "Customer balance mismatch."));
        }

        foreach (var sample in context.SupplierReconciliationSamples.Take(5))
        {
            // Supplier closing uses the same shape with purchases added and returns and payments
            // deducted, for example 0 + 800 − 100 − 500 = 200.
            var closing = sample.Opening + sample.Purchases - sample.Returns - sample.Payments;
            var ok = Math.Abs(closing - sample.SystemBalance) < 0.05m;
            list.Add(new AuditRecord(
                "AP-REC-" + sample.PartyCode, "Suppliers", "Supplier reconciliation " + sample.PartyCode,
                ok ? AuditStatus.Pass : AuditStatus.Fail,
                ok ? AuditSeverity.Low : AuditSeverity.High,
                $"Closing={closing:0.##}", $"System={sample.SystemBalance:0.##}",
                ok ? null : "Supplier balance mismatch."));
        }

        return list;
    }

    public static IReadOnlyList<AuditRecord> RunInventoryAudits(ReportSnapshot snapshot, OperationalAuditContext context)
    {
        var list = new List<AuditRecord>();
        // Up to ten stock samples are checked, each keyed by product and warehouse code in its
        // record Id.
        foreach (var sample in context.StockReconciliationSamples.Take(10))
        {
            // Quantities must agree to within 0.001, so a sample showing 10.000 calculated against
            // 10.0005 in the system passes, while 10.002 fails as Critical.
            var ok = Math.Abs(sample.CalculatedQty - sample.SystemQty) < 0.001m;
            list.Add(new AuditRecord(
                "INV-" + sample.ProductCode + "-" + sample.WarehouseCode, "Inventory",
                "Stock reconciliation " + sample.ProductCode + " @ " + sample.WarehouseCode,
                ok ? AuditStatus.Pass : AuditStatus.Fail,
                ok ? AuditSeverity.Low : AuditSeverity.Critical,
                $"Calc={sample.CalculatedQty:0.###}", $"System={sample.SystemQty:0.###}",
                ok ? null : "Stock quantity mismatch."));
        }

        // INV-000 appears only when the context has no stock samples; it passes if the snapshot
        // holds any stock lines and is otherwise NotApplicable.
        if (context.StockReconciliationSamples.Count == 0)
        {
            list.Add(new AuditRecord("INV-000", "Inventory", "Stock reconciliation samples",
                snapshot.Stock.Count > 0 ? AuditStatus.Pass : AuditStatus.NotApplicable, AuditSeverity.Low,
                "Stock ledger entries", $"Lines={snapshot.Stock.Count}"));
        }

        // The opening comparison runs only when both opening values are positive; a zero or
        // negative value on either side skips it.
        if (context.OpeningInventoryGl > 0 && context.OpeningStockValue > 0)
        {
            // Tolerance is 2% of the GL figure with a floor of 1: GL 10,000 gives 200, so a stock
            // value of 9,850 passes; GL 30 gives 0.6, raised to 1.
            var tol = Math.Max(1m, context.OpeningInventoryGl * 0.02m);
            // This check uses <= while the other checks use strict <, so a difference exactly
            // equal to the tolerance still passes.
            var ok = Math.Abs(context.OpeningInventoryGl - context.OpeningStockValue) <= tol;
            list.Add(new AuditRecord(
                "INV-GL-001", "Inventory",
                "Opening GL inventory vs opening stock ledger",
                ok ? AuditStatus.Pass : AuditStatus.Fail,
                AuditSeverity.High,
                "Opening GL ≈ opening stock value (2% tolerance)",
                $"OpenGL={context.OpeningInventoryGl:0.##} OpenStock={context.OpeningStockValue:0.##}"));
        }
        else if (context.GlInventoryBalance > 0 || context.StockLedgerValue > 0)
        {
            list.Add(new AuditRecord(
                "INV-GL-001", "Inventory", "Opening inventory anchor present",
                AuditStatus.NotApplicable, AuditSeverity.Low,
                "No opening inventory anchor",
                $"GL={context.GlInventoryBalance:0.##} Ledger={context.StockLedgerValue:0.##}"));
        }

        return list;
    }

    /// <summary>
    /// Each integration check passes only when its count is exactly zero; the failure severity
    /// differs by kind, Critical for sales and purchases and High for payments.
    /// </summary>
    public static IReadOnlyList<AuditRecord> RunIntegrationAudits(OperationalAuditContext context) =>
        new List<AuditRecord>
        {
            new AuditRecord("INT-SA-001", "Integration", "Posted sales with journals present",
                context.PostedSalesWithoutJournal == 0 ? AuditStatus.Pass : AuditStatus.Fail,
                context.PostedSalesWithoutJournal == 0 ? AuditSeverity.Low : AuditSeverity.Critical,
                "Sales posted and journals exist",
                context.PostedSalesWithoutJournal == 0 ? "OK" : $"{context.PostedSalesWithoutJournal} sales without journals"),
            new AuditRecord("INT-PU-001", "Integration", "Posted purchases linked to journals",
                context.PostedPurchasesWithoutJournal == 0 ? AuditStatus.Pass : AuditStatus.Fail,
                context.PostedPurchasesWithoutJournal == 0 ? AuditSeverity.Low : AuditSeverity.Critical,
                "Purchase posted with journal",
                context.PostedPurchasesWithoutJournal == 0 ? "OK" : $"{context.PostedPurchasesWithoutJournal} purchases without journals"),
            new AuditRecord("INT-PAY-001", "Integration", "Posted payments linked to journals",
                context.PostedPaymentsWithoutJournal == 0 ? AuditStatus.Pass : AuditStatus.Fail,
                context.PostedPaymentsWithoutJournal == 0 ? AuditSeverity.Low : AuditSeverity.High,
                "Payment posted with journal",
                context.PostedPaymentsWithoutJournal == 0 ? "OK" : $"{context.PostedPaymentsWithoutJournal} payments without journals"),
            new AuditRecord("INT-PAY-002", "Integration", "Payments fully allocated",
                context.UnallocatedPayments == 0 ? AuditStatus.Pass : AuditStatus.Fail, AuditSeverity.Medium,
                "0 unallocated posted payments",
                context.UnallocatedPayments == 0 ? "OK" : $"{context.UnallocatedPayments} unallocated"),
            new AuditRecord("INT-DEMO-001", "Integration", "Year demo document volume",
                context.YearDemoDocumentCount >= 12 ? AuditStatus.Pass : AuditStatus.Fail, AuditSeverity.High,
                ">= 12 YD invoices", $"{context.YearDemoDocumentCount}")
        };

    /// <summary>
    /// Counts below the thresholds only warn, except the year-demo document count, where zero fails
    /// as High.
    /// </summary>
    public static IReadOnlyList<AuditRecord> RunMasterDataAudits(OperationalAuditContext context) =>
    [
        new AuditRecord("MD-CUST-001", "MasterData", "Customer count ≥ 30",
            context.CustomerCount >= 30 ? AuditStatus.Pass : AuditStatus.Warning, AuditSeverity.Medium,
            ">= 30", $"{context.CustomerCount}"),
        new AuditRecord("MD-SUP-001", "MasterData", "Supplier count ≥ 20",
            context.SupplierCount >= 20 ? AuditStatus.Pass : AuditStatus.Warning, AuditSeverity.Medium,
            ">= 20", $"{context.SupplierCount}"),
        new AuditRecord("MD-ITEM-001", "MasterData", "Item count ≥ 100",
            context.ItemCount >= 100 ? AuditStatus.Pass : AuditStatus.Warning, AuditSeverity.Medium,
            ">= 100", $"{context.ItemCount}"),
        new AuditRecord("MD-YD-001", "Operations", "Year demo documents (YD- prefix)",
            context.YearDemoDocumentCount > 0 ? AuditStatus.Pass : AuditStatus.Fail, AuditSeverity.High,
            "> 0 YD documents", $"{context.YearDemoDocumentCount}")
    ];

    public static IReadOnlyList<AuditRecord> RunContractingAudits(OperationalAuditContext context)
    {
        // Companies not flagged as construction get one NotApplicable record instead of the five
        // checks, showing IndustryCode or a dash when it is null.
        if (!context.IsConstructionCompany)
        {
            return
            [
                new AuditRecord("CON-000", "Contracting", "Contracting audits (non-construction company)",
                    AuditStatus.NotApplicable, AuditSeverity.Low,
                    "Skipped for trading/retail profile", context.IndustryCode ?? "—")
            ];
        }

        // The contracting checks read only context values the caller computed; none looks at the
        // snapshot.
        return
        [
            new AuditRecord("CON-CERT-001", "Contracting", "Progress certificates posted with journals",
                context.CertificatesWithoutJournal == 0 ? AuditStatus.Pass : AuditStatus.Fail,
                context.CertificatesWithoutJournal == 0 ? AuditSeverity.Low : AuditSeverity.Critical,
                "0 posted certificates without journals",
                context.CertificatesWithoutJournal == 0 ? "OK" : $"{context.CertificatesWithoutJournal} orphan certificates"),
            new AuditRecord("CON-CERT-002", "Contracting", "No over-billed projects",
                context.OverBilledProjects == 0 ? AuditStatus.Pass : AuditStatus.Fail,
                AuditSeverity.Critical, "0 over-billed projects",
                context.OverBilledProjects == 0 ? "OK" : $"{context.OverBilledProjects} projects exceed contract"),
            new AuditRecord("CON-BOQ-001", "Contracting", "WBS BOQ lines present on active projects",
                context.ProjectsWithBoq > 0 ? AuditStatus.Pass : AuditStatus.Warning, AuditSeverity.Medium,
                ">= 1 project with BOQ", $"{context.ProjectsWithBoq} projects · {context.BoqLineCount} lines"),
            new AuditRecord("CON-RET-001", "Contracting", "Retention withheld tracked on certificates",
                context.RetentionTracked ? AuditStatus.Pass : AuditStatus.Warning, AuditSeverity.Medium,
                "Retention on posted IPCs",
                context.RetentionTracked ? "OK" : "No retention on certificates"),
            new AuditRecord("CON-DEMO-001", "Contracting", "Year demo includes certificates",
                context.YearDemoCertificateCount > 0 ? AuditStatus.Pass : AuditStatus.Fail, AuditSeverity.High,
                "> 0 YD certificates", $"{context.YearDemoCertificateCount}")
        ];
    }

    public static string ToMarkdown(OperationalAuditReport report)
    {
        // Output is a title, an executive summary table built from the report's aggregate
        // properties, and an error register with one row per record.
        var sb = new StringBuilder();
        sb.AppendLine("# TelriNia Operational Audit Report");
        sb.AppendLine();
        // Run stamps RunAt from DateTimeOffset.UtcNow, which matches the fixed UTC label written
        // here.
        sb.AppendLine($"**Run at:** {report.RunAt:yyyy-MM-dd HH:mm:ss} UTC");
        sb.AppendLine($"**Company:** `{report.CompanyId}`");
        sb.AppendLine();
        sb.AppendLine("## Executive Summary");
        sb.AppendLine();
        sb.AppendLine("| Metric | Value |");
        sb.AppendLine("|--------|-------|");
        sb.AppendLine($"| Total Tests | {report.Total} |");
        sb.AppendLine($"| Passed | {report.Passed} |");
        sb.AppendLine($"| Failed | {report.Failed} |");
        sb.AppendLine($"| Warnings | {report.Warnings} |");
        sb.AppendLine($"| Critical Open | {report.CriticalOpen} |");
        sb.AppendLine();
        sb.AppendLine("## Error Register");
        sb.AppendLine();
        sb.AppendLine("| ID | Module | Scenario | Status | Severity | Detail |");
        sb.AppendLine("|----|--------|----------|--------|----------|--------|");
        // Rows are ordered by descending Severity enum value, then by Id, so placing the most
        // severe items first depends on the enum's declared order.
        foreach (var r in report.Records.OrderByDescending(x => x.Severity).ThenBy(x => x.Id))
        {
            // The detail cell shows the first non-null of Error, Actual and Expected, falling back
            // to a dash when all are null.
            var detail = r.Error ?? r.Actual ?? r.Expected ?? "—";
            // Pipes in the detail are replaced with slashes so that text containing "|" does not
            // split the Markdown table cell.
            sb.AppendLine($"| {r.Id} | {r.Module} | {r.Scenario} | {r.Status} | {r.Severity} | {detail.Replace("|", "/")} |");
        }

        sb.AppendLine();
        sb.AppendLine("---");
        sb.Append("*Generated by OperationalAuditEngine*");
        return sb.ToString();
    }
}

/// <summary>
/// Carries the precomputed inputs the audit groups read; every property is init-only, so a context
/// is fully built by the caller before Run and is not changed by the engine.
/// </summary>
public sealed class OperationalAuditContext
{
    public int CustomerCount { get; init; }
    public int SupplierCount { get; init; }
    public int ItemCount { get; init; }
    public int YearDemoDocumentCount { get; init; }
    public int PostedSalesWithoutJournal { get; init; }
    public int PostedPurchasesWithoutJournal { get; init; }
    public int PostedPaymentsWithoutJournal { get; init; }
    public int PostedPurchaseCount { get; init; }
    public int UnallocatedPayments { get; init; }
    public decimal GlInventoryBalance { get; init; }
    public decimal GlInventoryMovement { get; init; }
    public decimal OpeningInventoryGl { get; init; }
    public decimal StockLedgerValue { get; init; }
    public decimal OpeningStockValue { get; init; }
    public decimal StockLedgerMovementValue { get; init; }
    /// <summary>
    /// The sample lists default to empty arrays, so the audits can call Take and Count on them when
    /// a caller sets nothing.
    /// </summary>
    public IReadOnlyList<CustomerReconciliationSample> CustomerReconciliationSamples { get; init; } = Array.Empty<CustomerReconciliationSample>();
    public IReadOnlyList<SupplierReconciliationSample> SupplierReconciliationSamples { get; init; } = Array.Empty<SupplierReconciliationSample>();
    public IReadOnlyList<StockReconciliationSample> StockReconciliationSamples { get; init; } = Array.Empty<StockReconciliationSample>();

    // Construction / progress billing
    public int CertificatesWithoutJournal { get; init; }
    public int OverBilledProjects { get; init; }
    public int ProjectsWithBoq { get; init; }
    public int BoqLineCount { get; init; }
    public bool RetentionTracked { get; init; }
    public int YearDemoCertificateCount { get; init; }
    /// <summary>
    /// Chooses between the full contracting checks and the single NotApplicable record in
    /// RunContractingAudits.
    /// </summary>
    public bool IsConstructionCompany { get; init; }
    /// <summary>
    /// Shown as the actual value of the skipped contracting record, with a dash used when this is
    /// null.
    /// </summary>
    public string? IndustryCode { get; init; }
}
