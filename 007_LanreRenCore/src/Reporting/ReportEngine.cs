/*
 * Builds tabular reports from an in-memory snapshot of invoices, journal lines, stock movements,
 * payments and accounts. Run picks a builder by the definition's Id, and each builder filters the
 * snapshot by the query's dates, party, state or account, shapes one ReportRow per record or
 * group, and hands the rows to ResultOf, which sums the named numeric columns into totals. Some
 * builders then add report-specific totals on top of those sums. Several cells carry a drill kind
 * and id that point at an invoice, party, product, journal or another report.
 */
namespace LanreRen.Core.Reporting;

/// <summary>محرك التقارير: يحسب صفوف التقارير ومجاميعها من لقطة البيانات.</summary>
public static class ReportEngine
{
    /// <summary>يبني التقرير حسب معرّفه.</summary>
    public static ReportResult Run(ReportDefinition definition, ReportSnapshot snapshot, ReportQuery query) => definition.Id switch
    {
        "sales-summary" => SalesSummary(definition, snapshot, query, "Sales"),
        "sales-invoices" => InvoiceList(definition, snapshot, query, "Sales"),
        "sales-register" => Register(definition, snapshot, query, "Sales"),
        "ar" => Subledger(definition, snapshot, query, "Sales"),
        "ar-ageing" => Ageing(definition, snapshot, query, "Sales"),
        "trial-balance" => Trial(definition, snapshot, query),
        "gl" => Ledger(definition, snapshot, query),
        "purchase-invoices" => InvoiceList(definition, snapshot, query, "Purchase"),
        "ap" => Subledger(definition, snapshot, query, "Purchase"),
        "ap-ageing" => Ageing(definition, snapshot, query, "Purchase"),
        "stock-ledger" => Stock(definition, snapshot, query),
        "sales-trend" => Trend(definition, snapshot, query, "Sales"),
        "overdue-dso" => OverdueDso(definition, snapshot, query, "Sales"),
        "customer-statement" => Statement(definition, snapshot, query, "Sales"),
        "profit-loss" => ProfitLoss(definition, snapshot, query),
        "balance-sheet" => BalanceSheet(definition, snapshot, query),
        "cash-flow" => CashFlow(definition, snapshot, query),
        _ => new ReportResult(definition.Id, definition.Columns, Array.Empty<ReportRow>(), new Dictionary<string, decimal>()),
    };

    /// <summary>
    /// Shared filter for the posted-only reports: a blank or whitespace query.State means "Posted",
    /// while any other value must match exactly. Party and invoice-date bounds apply only when they
    /// are set.
    /// </summary>
    private static IEnumerable<ReportInvoice> Posted(
        ReportSnapshot snapshot, ReportQuery query, string direction) => snapshot.Invoices.Where(i =>
        i.Direction == direction
        && (string.IsNullOrWhiteSpace(query.State) ? i.State == "Posted" : i.State == query.State)
        && (query.PartyId == null || i.PartyId == query.PartyId)
        && InRange(i.InvoiceDate, query.From, query.To));

    /// <summary>
    /// Both bounds are inclusive, and a null bound leaves that side open, so two null bounds accept
    /// every date.
    /// </summary>
    private static bool InRange(
        DateTimeOffset date, DateTimeOffset? from, DateTimeOffset? to)
        => (from == null || date >= from.Value)
           && (to == null || date <= to.Value);

    /// <summary>
    /// Gives a single summary row. The count covers invoices of every state in the date range,
    /// while posted, total and tax cover only "Posted" ones. The query's PartyId and State are not
    /// applied here.
    /// </summary>
    private static ReportResult SalesSummary(
        ReportDefinition def, ReportSnapshot snapshot, ReportQuery query, string direction)
    {
        var invoices = snapshot.Invoices.Where(i =>
            i.Direction == direction && InRange(i.InvoiceDate, query.From, query.To)).ToList();
        var posted = invoices.Where(i => i.State == "Posted").ToList();
        var rows = new List<ReportRow>
        {
            new(new ReportCell[]
            {
                Cell("count", invoices.Count.ToString(), invoices.Count),
                Cell("posted", posted.Count.ToString(), posted.Count),
                Cell("total", posted.Sum(i => i.Total).ToString("0.##"), posted.Sum(i => i.Total)),
                Cell("tax", posted.Sum(i => i.TaxAmount).ToString("0.##"), posted.Sum(i => i.TaxAmount)),
            }),
        };
        // Totals are built directly rather than through ResultOf, so they also hold the two counts
        // as decimals.
        var totals = new Dictionary<string, decimal>
        {
            ["count"] = invoices.Count,
            ["posted"] = posted.Count,
            ["total"] = posted.Sum(i => i.Total),
            ["tax"] = posted.Sum(i => i.TaxAmount),
        };
        return new ReportResult(def.Id, def.Columns, rows, totals);
    }

    /// <summary>
    /// Unlike Posted, the State filter here is skipped only when it is null, so a null state lists
    /// drafts and every other state together. Rows are sorted newest invoice first.
    /// </summary>
    private static ReportResult InvoiceList(
        ReportDefinition def, ReportSnapshot snapshot, ReportQuery query, string direction)
    {
        var rows = snapshot.Invoices.Where(i =>
                i.Direction == direction
                && (query.State == null || i.State == query.State)
                && (query.PartyId == null || i.PartyId == query.PartyId)
                && InRange(i.InvoiceDate, query.From, query.To))
            .OrderByDescending(i => i.InvoiceDate)
            .Select(i => new ReportRow(new ReportCell[]
            {
                Cell("number", i.Number, drillKind: "invoice", drillId: i.Id.ToString()),
                Cell("date", i.InvoiceDate.ToString("yyyy-MM-dd")),
                Cell("party", i.PartyName, drillKind: "party", drillId: i.PartyId.ToString()),
                Cell("type", i.InvoiceType),
                Cell("state", i.State),
                Cell("total", i.Total.ToString("0.##"), i.Total),
                Cell("tax", i.TaxAmount.ToString("0.##"), i.TaxAmount),
                Cell("outstanding", i.Outstanding.ToString("0.##"), i.Outstanding),
            }))
            .ToList();
        // Only total, tax and outstanding are summed. Number, date, party, type and state have no
        // amount, so they get no totals.
        return ResultOf(def, rows, "total", "tax", "outstanding");
    }

    /// <summary>
    /// Produces one row per invoice line of each posted invoice, so an invoice with no lines adds
    /// nothing. Rows follow snapshot order rather than date.
    /// </summary>
    private static ReportResult Register(
        ReportDefinition def, ReportSnapshot snapshot, ReportQuery query, string direction)
    {
        var rows = new List<ReportRow>();
        foreach (var invoice in Posted(snapshot, query, direction))
        {
            foreach (var line in invoice.Lines)
            {
                rows.Add(new ReportRow(new ReportCell[]
                {
                    Cell("number", invoice.Number, drillKind: "invoice", drillId: invoice.Id.ToString()),
                    Cell("date", invoice.InvoiceDate.ToString("yyyy-MM-dd")),
                    Cell("party", invoice.PartyName),
                    Cell("item", line.Description),
                    Cell("qty", line.Quantity.ToString("0.##"), line.Quantity),
                    Cell("amount", line.LineAmount.ToString("0.##"), line.LineAmount),
                    Cell("tax", line.TaxAmount.ToString("0.##"), line.TaxAmount),
                }));
            }
        }
        // The qty total adds quantities across all items, whatever their units.
        return ResultOf(def, rows, "qty", "amount", "tax");
    }

    /// <summary>
    /// Rolls posted invoices up into one row per party, with rows in the order each party first
    /// appears.
    /// </summary>
    private static ReportResult Subledger(
        ReportDefinition def, ReportSnapshot snapshot, ReportQuery query, string direction)
    {
        // The key pairs id with name, so the same PartyId under two spellings of the name yields
        // two separate rows.
        var rows = Posted(snapshot, query, direction)
            .GroupBy(i => new { i.PartyId, i.PartyName })
            .Select(g => new ReportRow(new ReportCell[]
            {
                Cell("party", g.Key.PartyName, drillKind: "party", drillId: g.Key.PartyId.ToString()),
                Cell("invoices", g.Count().ToString(), g.Count()),
                Cell("total", g.Sum(i => i.Total).ToString("0.##"), g.Sum(i => i.Total)),
                Cell("outstanding", g.Sum(i => i.Outstanding).ToString("0.##"), g.Sum(i => i.Outstanding)),
            }))
            .ToList();
        return ResultOf(def, rows, "total", "outstanding");
    }

    /// <summary>
    /// Splits each party's unpaid posted invoices into age buckets measured against asOn.
    /// </summary>
    private static ReportResult Ageing(
        ReportDefinition def, ReportSnapshot snapshot, ReportQuery query, string direction)
    {
        // Without an AsOn in the query, the clock time at the moment of the call is used, so
        // repeated runs can move invoices between buckets.
        var asOn = query.AsOn ?? DateTimeOffset.UtcNow;
        // Only invoices with a positive outstanding balance are aged. The date range still filters
        // on the invoice date, not on the due date.
        var rows = Posted(snapshot, query, direction)
            .Where(i => i.Outstanding > decimal.Zero)
            .GroupBy(i => new { i.PartyId, i.PartyName })
            .Select(g =>
            {
                // Running sums for the four buckets, reset for each party group.
                decimal b0 = 0, b31 = 0, b61 = 0, b90 = 0;
                foreach (var invoice in g)
                {
                    // An invoice with no DueDate is aged from its InvoiceDate.
                    var bucket = AgeingRules.Bucket(AgeingRules.DaysOverdue(
                        asOn, invoice.DueDate ?? invoice.InvoiceDate));
                    switch (bucket)
                    {
                        case "b0": b0 += invoice.Outstanding; break;
                        case "b31": b31 += invoice.Outstanding; break;
                        case "b61": b61 += invoice.Outstanding; break;
                        // Any bucket name other than b0, b31 or b61 lands in b90. Every invoice
                        // therefore counts in exactly one bucket, and the row's outstanding equals
                        // the group's full outstanding.
                        default: b90 += invoice.Outstanding; break;
                    }
                }
                return new ReportRow(new ReportCell[]
                {
                    Cell("party", g.Key.PartyName, drillKind: "party", drillId: g.Key.PartyId.ToString()),
                    Cell("b0", b0.ToString("0.##"), b0),
                    Cell("b31", b31.ToString("0.##"), b31),
                    Cell("b61", b61.ToString("0.##"), b61),
                    Cell("b90", b90.ToString("0.##"), b90),
                    Cell("outstanding", (b0 + b31 + b61 + b90).ToString("0.##"), b0 + b31 + b61 + b90),
                });
            })
            .ToList();
        // The party column is text only, so the totals are the per-bucket sums plus their grand
        // total.
        return ResultOf(def, rows, "b0", "b31", "b61", "b90", "outstanding");
    }

    /// <summary>
    /// Journal lines are filtered by PostedAt and, when query.Account is non-blank, by an exact
    /// account code match.
    /// </summary>
    private static IEnumerable<ReportJournalLine> JournalSlice(
        ReportSnapshot snapshot, ReportQuery query)
        => snapshot.Journals.Where(l =>
            InRange(l.PostedAt, query.From, query.To)
            && (string.IsNullOrWhiteSpace(query.Account) || l.AccountCode == query.Account));

    /// <summary>
    /// Gives one row per account code, sorted by code, with debit and credit summed separately
    /// rather than netted.
    /// </summary>
    private static ReportResult Trial(
        ReportDefinition def, ReportSnapshot snapshot, ReportQuery query)
    {
        // The account cell drills to "gl:" plus the code, which is the general ledger report for
        // that one account.
        var rows = JournalSlice(snapshot, query)
            .GroupBy(l => l.AccountCode)
            .OrderBy(g => g.Key)
            .Select(g => new ReportRow(new ReportCell[]
            {
                Cell("account", g.Key, drillKind: "report", drillId: "gl:" + g.Key),
                Cell("debit", g.Sum(x => x.Debit).ToString("0.##"), g.Sum(x => x.Debit)),
                Cell("credit", g.Sum(x => x.Credit).ToString("0.##"), g.Sum(x => x.Credit)),
            }))
            .ToList();
        // On a balanced set of journals the debit and credit totals come out equal.
        return ResultOf(def, rows, "debit", "credit");
    }

    /// <summary>
    /// Lists each journal line in the slice oldest first, with no grouping and no running balance.
    /// </summary>
    private static ReportResult Ledger(
        ReportDefinition def, ReportSnapshot snapshot, ReportQuery query)
    {
        var rows = JournalSlice(snapshot, query)
            .OrderBy(l => l.PostedAt)
            .Select(l => new ReportRow(new ReportCell[]
            {
                Cell("date", l.PostedAt.ToString("yyyy-MM-dd")),
                Cell("number", l.JournalNumber, drillKind: "journal", drillId: l.JournalId.ToString()),
                Cell("account", l.AccountCode),
                Cell("memo", l.Memo),
                Cell("debit", l.Debit.ToString("0.##"), l.Debit),
                Cell("credit", l.Credit.ToString("0.##"), l.Credit),
            }))
            .ToList();
        return ResultOf(def, rows, "debit", "credit");
    }

    /// <summary>
    /// Lists stock movements newest first. Only the date range applies, so the query's party, state
    /// and account are ignored.
    /// </summary>
    private static ReportResult Stock(
        ReportDefinition def, ReportSnapshot snapshot, ReportQuery query)
    {
        var rows = snapshot.Stock
            .Where(s => InRange(s.OccurredAt, query.From, query.To))
            .OrderByDescending(s => s.OccurredAt)
            .Select(s => new ReportRow(new ReportCell[]
            {
                Cell("date", s.OccurredAt.ToString("yyyy-MM-dd")),
                Cell("item", s.ProductName, drillKind: "product", drillId: s.ProductId.ToString()),
                Cell("qty", s.Quantity.ToString("0.##"), s.Quantity),
                Cell("reason", s.Reason),
            }))
            .ToList();
        // The qty total is the plain sum of the signed movement quantities, mixing products.
        return ResultOf(def, rows, "qty");
    }

    /// <summary>
    /// Groups posted invoices by calendar month of the UTC invoice time.
    /// </summary>
    private static ReportResult Trend(
        ReportDefinition def, ReportSnapshot snapshot, ReportQuery query, string direction)
    {
        // The "yyyy-MM" keys sort in time order as plain strings. Because the month is taken in
        // UTC, an invoice stamped just after local midnight on the first of a month at +03:00
        // falls into the previous month.
        var rows = Posted(snapshot, query, direction)
            .GroupBy(i => i.InvoiceDate.UtcDateTime.ToString("yyyy-MM"))
            .OrderBy(g => g.Key)
            .Select(g => new ReportRow(new ReportCell[]
            {
                Cell("period", g.Key),
                Cell("invoices", g.Count().ToString(), g.Count()),
                Cell("total", g.Sum(i => i.Total).ToString("0.##"), g.Sum(i => i.Total)),
                Cell("tax", g.Sum(i => i.TaxAmount).ToString("0.##"), g.Sum(i => i.TaxAmount)),
                Cell("outstanding", g.Sum(i => i.Outstanding).ToString("0.##"), g.Sum(i => i.Outstanding)),
            }))
            .ToList();
        // Unlike the other count columns, "invoices" is summed here as well.
        return ResultOf(def, rows, "invoices", "total", "tax", "outstanding");
    }

    /// <summary>
    /// Works out days sales outstanding from posted invoices and lists the overdue ones beside it.
    /// </summary>
    private static ReportResult OverdueDso(
        ReportDefinition def, ReportSnapshot snapshot, ReportQuery query, string direction)
    {
        // asOn decides both what is overdue and, when only From is set, where the DSO period ends.
        var asOn = query.AsOn ?? DateTimeOffset.UtcNow;
        // This list ignores the query's date range and State: posted invoices of any date feed the
        // receivable and the overdue rows.
        var invoices = snapshot.Invoices.Where(i =>
            i.Direction == direction
            && i.State == "Posted"
            && (query.PartyId == null || i.PartyId == query.PartyId)).ToList();
        // Only sales falls inside From..To, so a past-due invoice from before the period still
        // counts as receivable here.
        var sales = invoices
            .Where(i => InRange(i.InvoiceDate, query.From, query.To))
            .Sum(i => i.Total);
        // Receivable takes the outstanding balance of every posted invoice in the list, whatever
        // its invoice date.
        var receivable = invoices.Sum(i => i.Outstanding);
        // See PeriodDays: with no From set, the period falls back to 30 days.
        var days = PeriodDays(query.From, query.To, asOn);
        var dso = DsoRules.Compute(receivable, sales, days);
        // An invoice counts as overdue only when its due date, or its invoice date if there is
        // none, is strictly before asOn. Rows are sorted by most days overdue first.
        var rows = invoices
            .Where(i => i.Outstanding > decimal.Zero
                        && (i.DueDate ?? i.InvoiceDate) < asOn)
            .OrderByDescending(i => AgeingRules.DaysOverdue(asOn, i.DueDate ?? i.InvoiceDate))
            .Select(i =>
            {
                // The same day count is worked out again here for the row, because the OrderBy
                // above does not keep it.
                var overdue = AgeingRules.DaysOverdue(asOn, i.DueDate ?? i.InvoiceDate);
                return new ReportRow(new ReportCell[]
                {
                    Cell("number", i.Number, drillKind: "invoice", drillId: i.Id.ToString()),
                    Cell("date", i.InvoiceDate.ToString("yyyy-MM-dd")),
                    Cell("due", (i.DueDate ?? i.InvoiceDate).ToString("yyyy-MM-dd")),
                    Cell("party", i.PartyName, drillKind: "party", drillId: i.PartyId.ToString()),
                    Cell("days", overdue.ToString(), overdue),
                    Cell("outstanding", i.Outstanding.ToString("0.##"), i.Outstanding),
                });
            })
            .ToList();
        // Only outstanding is summed from the rows. The other figures are added below as extra
        // totals, and the receivable itself is not reported.
        var result = ResultOf(def, rows, "outstanding");
        var totals = new Dictionary<string, decimal>(result.Totals)
        {
            ["sales"] = sales,
            ["days"] = days,
            ["dso"] = dso,
            ["overdue"] = rows.Count,
        };
        return new ReportResult(result.Id, result.Columns, result.Rows, totals);
    }

    /// <summary>كشف عميل بالفواتير مرتّبة حسب التاريخ.</summary>
    private static ReportResult Statement(
        ReportDefinition def, ReportSnapshot snapshot, ReportQuery query, string direction)
    {
        // Includes invoices of every state, not only posted ones, sorted oldest first. A null
        // PartyId lists every party together.
        var rows = snapshot.Invoices.Where(i =>
                i.Direction == direction
                && (query.PartyId == null || i.PartyId == query.PartyId)
                && InRange(i.InvoiceDate, query.From, query.To))
            .OrderBy(i => i.InvoiceDate)
            .Select(i => new ReportRow(new ReportCell[]
            {
                Cell("number", i.Number, drillKind: "invoice", drillId: i.Id.ToString()),
                Cell("date", i.InvoiceDate.ToString("yyyy-MM-dd")),
                Cell("party", i.PartyName, drillKind: "party", drillId: i.PartyId.ToString()),
                Cell("state", i.State),
                Cell("total", i.Total.ToString("0.##"), i.Total),
                Cell("outstanding", i.Outstanding.ToString("0.##"), i.Outstanding),
            }))
            .ToList();
        return ResultOf(def, rows, "total", "outstanding");
    }

    /// <summary>قائمة الدخل بالحسابات — الإيرادات ناقص المصروفات.</summary>
    private static ReportResult ProfitLoss(ReportDefinition def, ReportSnapshot snapshot, ReportQuery query)
    {
        // Income and expense are kept apart so that net can be worked out after the loop.
        var rows = new List<ReportRow>();
        decimal income = 0m, expense = 0m;
        // Accounts are taken from journal lines within From..To only. The order by Type and then
        // Code keeps each section together.
        foreach (var g in AccountBalances(snapshot, query.From, query.To)
                     .Where(g => StatementMapping.IsProfitLoss(g.Account.Type))
                     .OrderBy(g => g.Account.Type).ThenBy(g => g.Account.Code))
        {
            // How debit and credit become a signed amount depends on StatementMapping.Signed for
            // that account type.
            var amount = StatementMapping.Signed(g.Account.Type, g.Debit, g.Credit);
            // Only "Income" feeds income, and any other profit-and-loss type is counted as
            // expense. For example, income 1000 and expense 600 give a net of 400.
            if (g.Account.Type == "Income") income += amount; else expense += amount;
            rows.Add(new ReportRow(new ReportCell[]
            {
                Cell("section", g.Account.Type),
                Cell("account", g.Account.Name + " · " + g.Account.Code, drillKind: "report", drillId: "gl:" + g.Account.Code),
                Cell("amount", amount.ToString("0.##"), amount),
            }));
        }

        // The "amount" total below is the plain sum of all rows, so it mixes income and expense,
        // while "net" subtracts expense from income.
        var net = income - expense;
        var result = ResultOf(def, rows, "amount");
        var totals = new Dictionary<string, decimal>(result.Totals)
        {
            ["income"] = income,
            ["expense"] = expense,
            ["net"] = net,
        };
        return new ReportResult(result.Id, result.Columns, result.Rows, totals);
    }

    /// <summary>الميزانية بالحسابات — تُغلق بصافي الفترة كبند ضمن حقوق الملكية.</summary>
    private static ReportResult BalanceSheet(ReportDefinition def, ReportSnapshot snapshot, ReportQuery query)
    {
        // The balance date falls back from AsOn to To and then to the current time.
        var asOn = query.AsOn ?? query.To ?? DateTimeOffset.UtcNow;
        var rows = new List<ReportRow>();
        decimal assets = 0m, liabilities = 0m, equity = 0m;
        // Balances run from the start of the journals through asOn, with no lower bound, as
        // balance-sheet figures are cumulative.
        foreach (var g in AccountBalances(snapshot, null, asOn)
                     .Where(g => StatementMapping.IsBalanceSheet(g.Account.Type))
                     .OrderBy(g => g.Account.Type).ThenBy(g => g.Account.Code))
        {
            var amount = StatementMapping.Signed(g.Account.Type, g.Debit, g.Credit);
            switch (g.Account.Type)
            {
                case "Asset": assets += amount; break;
                case "Liability": liabilities += amount; break;
                // Every balance-sheet type other than Asset and Liability is added to equity.
                default: equity += amount; break;
            }
            rows.Add(new ReportRow(new ReportCell[]
            {
                Cell("section", g.Account.Type),
                Cell("account", g.Account.Name + " · " + g.Account.Code, drillKind: "report", drillId: "gl:" + g.Account.Code),
                Cell("amount", amount.ToString("0.##"), amount),
            }));
        }

        // Profit-and-loss accounts are reduced to one cumulative figure, with Expense amounts
        // negated, so that the sheet can close against equity. This walks the journals a second
        // time.
        var incomeToDate = AccountBalances(snapshot, null, asOn)
            .Where(g => StatementMapping.IsProfitLoss(g.Account.Type))
            .Sum(g => StatementMapping.Signed(g.Account.Type, g.Debit, g.Credit)
                      * (g.Account.Type == "Expense" ? -1 : 1));
        // The closing row has no drill link and is placed after all account rows, whatever their
        // sort order.
        rows.Add(new ReportRow(new ReportCell[]
        {
            Cell("section", "Equity"),
            Cell("account", "صافي الفترة"),
            Cell("amount", incomeToDate.ToString("0.##"), incomeToDate),
        }));

        // gap is zero when the sheet balances. For example, assets 1000 against liabilities 400,
        // equity 500 and period net 100 give 0.
        var gap = assets - (liabilities + equity + incomeToDate);
        var result = ResultOf(def, rows, "amount");
        var totals = new Dictionary<string, decimal>(result.Totals)
        {
            ["assets"] = assets,
            ["liabilities"] = liabilities,
            ["equity"] = equity + incomeToDate,
            ["difference"] = gap,
        };
        return new ReportResult(result.Id, result.Columns, result.Rows, totals);
    }

    /// <summary>التدفق النقدي من الدفعات المرحّلة.</summary>
    private static ReportResult CashFlow(ReportDefinition def, ReportSnapshot snapshot, ReportQuery query)
    {
        // A null Payments list is treated as empty. Only posted payments with PaidAt inside the
        // range are counted.
        var payments = (snapshot.Payments ?? Array.Empty<ReportPayment>()).Where(p =>
            p.State == "Posted" && InRange(p.PaidAt, query.From, query.To)).ToList();
        // Months are taken from PaidAt in its own offset, not in UTC as in Trend.
        var rows = payments
            .GroupBy(p => p.PaidAt.ToString("yyyy-MM"))
            .OrderBy(g => g.Key)
            .Select(g =>
            {
                // Only "Receive" and "Pay" directions are counted, so a payment with any other
                // direction sits in no column and no total.
                var inflow = g.Where(p => p.Direction == "Receive").Sum(p => p.Amount);
                var outflow = g.Where(p => p.Direction == "Pay").Sum(p => p.Amount);
                return new ReportRow(new ReportCell[]
                {
                    Cell("period", g.Key),
                    Cell("inflow", inflow.ToString("0.##"), inflow),
                    Cell("outflow", outflow.ToString("0.##"), outflow),
                    Cell("net", (inflow - outflow).ToString("0.##"), inflow - outflow),
                });
            })
            .ToList();
        var result = ResultOf(def, rows, "inflow", "outflow", "net");
        // These keys re-store the sums that ResultOf already computed, so the values do not
        // change. GetValueOrDefault would give 0 for a missing key.
        var totals = new Dictionary<string, decimal>(result.Totals)
        {
            ["inflow"] = result.Totals.GetValueOrDefault("inflow"),
            ["outflow"] = result.Totals.GetValueOrDefault("outflow"),
            ["net"] = result.Totals.GetValueOrDefault("net"),
        };
        return new ReportResult(result.Id, result.Columns, result.Rows, totals);
    }

    /// <summary>
    /// حساب رئيسي بمدين ودائن لفترة — جذر قائمتي الدخل والمركز المالي،
    /// فلا يُحسب الرصيد في استعلامَين مختلفين فيختلف المجموع بين التقريرين.
    /// </summary>
    private static IEnumerable<(ReportAccount Account, decimal Debit, decimal Credit)> AccountBalances(
        ReportSnapshot snapshot, DateTimeOffset? from, DateTimeOffset? to)
    {
        // Lines are joined to the chart through StatementMapping.Find, and a null chart is treated
        // as empty.
        var chart = snapshot.Accounts ?? Array.Empty<ReportAccount>();
        // Lines whose code finds no account are dropped. Grouping uses the found account's Code,
        // and accounts with no lines in range produce no entry.
        return snapshot.Journals.Where(l => InRange(l.PostedAt, from, to))
            .Select(l => (line: l, account: StatementMapping.Find(chart, l.AccountCode)))
            .Where(x => x.account is not null)
            .GroupBy(x => x.account!.Code)
            .Select(g => (g.First().account!, g.Sum(x => x.line.Debit), g.Sum(x => x.line.Credit)));
    }

    /// <summary>
    /// Counts the calendar days of the DSO period, with both ends included and a minimum of 1.
    /// </summary>
    private static int PeriodDays(DateTimeOffset? from, DateTimeOffset? to, DateTimeOffset asOn)
    {
        // For example, From on the 1st and To on the 10th give 9 + 1 = 10 days. A To earlier than
        // From is clamped to 1.
        if (from != null && to != null)
        {
            return Math.Max(1,
                (int)Math.Floor((to.Value.UtcDateTime.Date - from.Value.UtcDateTime.Date).TotalDays) + 1);
        }

        // With only From set, the period ends at asOn.
        if (from != null)
        {
            return Math.Max(1,
                (int)Math.Floor((asOn.UtcDateTime.Date - from.Value.UtcDateTime.Date).TotalDays) + 1);
        }

        // With no From, or with only To set, a fixed 30-day period is used.
        return 30;
    }

    /// <summary>
    /// Sums each named column across all rows into the totals. Each name must be distinct, because
    /// ToDictionary throws on a repeated key.
    /// </summary>
    private static ReportResult ResultOf(
        ReportDefinition def, IReadOnlyList<ReportRow> rows, params string[] moneyCols)
    {
        // In each row the first cell with that column name counts. A missing cell or a null Amount
        // adds 0, so empty rows give totals of 0.
        var totals = moneyCols.ToDictionary(
            col => col,
            col => rows.Sum(r => r.Cells.FirstOrDefault(c => c.Column == col)?.Amount ?? 0m));
        return new ReportResult(def.Id, def.Columns, rows, totals);
    }

    /// <summary>
    /// A text-only cell leaves amount null, which keeps it out of every ResultOf total. The drill
    /// kind and id are set only for cells that link elsewhere.
    /// </summary>
    private static ReportCell Cell(
        string column, string text, decimal? amount = null,
        string? drillKind = null, string? drillId = null)
        => new(column, text, amount, drillKind, drillId);
}
