/*
 * Seeds a demo year of trading for one company, with one posted sales invoice and one posted
 * purchase invoice for each of the twelve months ending in the current month. EnsureAsync can
 * first wipe earlier rows through ClearAsync. It then stops if any prefixed invoice already
 * exists, or if the company lacks customers, suppliers or products. Otherwise it builds the
 * invoices in memory, saves them in one call, and passes the same prefix to the accounting link
 * and company tagging steps. The number prefix is the only marker the existence check and
 * ClearAsync rely on.
 */
using LanreRen.Core.Commercial;
using LanreRen.Core.Crm;
using LanreRen.Core.Inventory;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

/// <summary>
/// سنة عمل كاملة (12 شهراً) لنشاط <c>trading</c> — فواتير مبيعات/مشتريات متوازنة مع الدفتر.
/// </summary>
public static class ActivityTradingYearDemoPack
{
    /// <summary>
    /// Every seeded invoice number starts with this prefix, so changing it leaves rows seeded
    /// earlier invisible to both the skip check and ClearAsync.
    /// </summary>
    public const string DocPrefix = "TRD-YD-";

    public static async Task<object> EnsureAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        DateTimeOffset now,
        bool force,
        CancellationToken ct,
        Action<int, string>? reportProgress = null)
    {
        if (force)
            await ClearAsync(db, request.CompanyId, ct);

        // A single matching invoice counts as already seeded, even if an earlier run stopped
        // partway.
        if (await db.Invoices.AnyAsync(i => i.CompanyId == request.CompanyId
                                          && i.Number.StartsWith(DocPrefix), ct))
            return new { ok = true, message = "Trading year demo already seeded." };

        // The query takes the first tax code it finds for the company, with no ordering, and a
        // missing or non-positive rate falls back to 0.14.
        var vatRate = await db.TaxCodes.AsNoTracking()
                          .Where(t => t.CompanyId == request.CompanyId)
                          .Select(t => t.Rate)
                          .FirstOrDefaultAsync(ct);
        if (vatRate <= 0) vatRate = 0.14m;

        var customers = await db.Parties.AsNoTracking()
            .Where(p => p.CompanyId == request.CompanyId && p.IsCustomer)
            .Take(6)
            .ToListAsync(ct);
        var suppliers = await db.Parties.AsNoTracking()
            .Where(p => p.CompanyId == request.CompanyId && p.IsSupplier)
            .Take(6)
            .ToListAsync(ct);
        var products = await db.Products.AsNoTracking()
            .Where(p => p.CompanyId == request.CompanyId)
            .Take(6)
            .ToListAsync(ct);
        // The method still reports ok here, though nothing was written.
        if (customers.Count == 0 || suppliers.Count == 0 || products.Count == 0)
            return new { ok = true, message = "Missing masters for trading year demo." };

        // The anchor is the first day of the current month at 08:00 UTC, and the loop runs from
        // eleven months before it up to that month.
        var anchor = new DateTimeOffset(now.Year, now.Month, 1, 8, 0, 0, TimeSpan.Zero);
        var yearStart = anchor.AddMonths(-11);
        for (var m = 0; m < 12; m++)
        {
            // Progress climbs from 15 to 92 in steps of 7.
            reportProgress?.Invoke(15 + m * 7, $"تجارة — شهر {m + 1}/12");
            var month = yearStart.AddMonths(m);
            var invoiceDate = month.AddDays(14);
            var n = m + 1;

            // Master rows rotate by modulo, so with four customers the fifth month (m = 4) reuses
            // the first.
            var customer = customers[m % customers.Count];
            var supplier = suppliers[m % suppliers.Count];
            var product = products[m % products.Count];
            // Worked example at m = 3: the sale is 13 units at 1320, and the purchase is 15 units
            // at 975.
            var qty = 10 + m;
            var salesPrice = 1200m + m * 40;
            var purchasePrice = 900m + m * 25;

            var salesId = Guid.NewGuid();
            var sales = new CommercialInvoice
            {
                Id = salesId,
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Direction = "Sales",
                Number = $"{DocPrefix}SA-{n:00}",
                State = "Posted",
                PartyId = customer.Id,
                Currency = request.CurrencyCode,
                InvoiceDate = invoiceDate,
                DueDate = invoiceDate.AddDays(30),
                CostCenter = "SALES",
                CreatedAt = invoiceDate,
                UpdatedAt = invoiceDate,
                Lines = new List<CommercialInvoiceLine>
                {
                    new()
                    {
                        Id = Guid.NewGuid(),
                        InvoiceId = salesId,
                        LineNo = 1,
                        ProductId = product.Id,
                        Description = $"فاتورة جملة {n:00}",
                        Quantity = qty,
                        UnitPrice = salesPrice,
                        TaxRate = vatRate
                    }
                }
            };
            // Recalculate runs before Add, so whatever totals it derives from the line are stored
            // with the invoice.
            InvoiceCalculator.Recalculate(sales);
            db.Invoices.Add(sales);

            var purchId = Guid.NewGuid();
            var purchase = new CommercialInvoice
            {
                Id = purchId,
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Direction = "Purchase",
                Number = $"{DocPrefix}PU-{n:00}",
                State = "Posted",
                PartyId = supplier.Id,
                Currency = request.CurrencyCode,
                InvoiceDate = invoiceDate.AddDays(-2),
                DueDate = invoiceDate.AddDays(21),
                CostCenter = "OPS",
                CreatedAt = invoiceDate,
                UpdatedAt = invoiceDate,
                Lines = new List<CommercialInvoiceLine>
                {
                    new()
                    {
                        Id = Guid.NewGuid(),
                        InvoiceId = purchId,
                        LineNo = 1,
                        ProductId = product.Id,
                        Description = $"مشتريات جملة {n:00}",
                        Quantity = qty + 2,
                        UnitPrice = purchasePrice,
                        TaxRate = vatRate
                    }
                }
            };
            InvoiceCalculator.Recalculate(purchase);
            db.Invoices.Add(purchase);
        }

        // One save commits all 24 invoices before the link step, which receives only the prefix,
        // goes looking for them.
        await db.SaveChangesAsync(ct);
        await ActivityYearDemoAccountingLink.EnsureAsync(db, request, DocPrefix, ct);
        await OperatingActivitySeedScope.EnsureCompanyTaggedAsync(db, request, ct);
        return new
        {
            ok = true,
            profile = DocPrefix,
            months = 12
        };
    }

    public static async Task ClearAsync(LanreRenDbContext db, Guid companyId, CancellationToken ct)
    {
        // This loads every prefixed invoice for the company and saves at once, so the deletion is
        // committed before EnsureAsync checks for existing rows.
        var rows = await db.Invoices
            .Where(i => i.CompanyId == companyId && i.Number.StartsWith(DocPrefix))
            .ToListAsync(ct);
        db.Invoices.RemoveRange(rows);
        await db.SaveChangesAsync(ct);
    }
}
