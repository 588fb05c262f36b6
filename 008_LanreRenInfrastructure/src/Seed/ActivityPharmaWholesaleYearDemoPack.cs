/*
 * Seeds a year of demo pharma wholesale trading for one company: for each of twelve months ending
 * with the current one it adds one posted sales invoice and one posted purchase invoice, all
 * numbered under a shared prefix. Existing invoices with that prefix either stop the run or, when
 * forced, are deleted first through ClearAsync. Customers, suppliers, products and a tax rate are
 * read from the company's existing data. After saving, it passes the prefix to the accounting link
 * step and then tags the company.
 */
using LanreRen.Core.Commercial;
using LanreRen.Core.Crm;
using LanreRen.Core.Tax;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

/// <summary>شركة جملة أدوية — 12 شهراً مبيعات + مشتريات أدوية.</summary>
public static class ActivityPharmaWholesaleYearDemoPack
{
    /// <summary>
    /// Every invoice number begins with this prefix, and both the duplicate check and ClearAsync
    /// select invoices by it.
    /// </summary>
    public const string DocPrefix = "PHW-YD-";

    /// <summary>
    /// Returns an anonymous object describing whether the run seeded or skipped; reportProgress
    /// receives a percentage and an Arabic status text.
    /// </summary>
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
        else
        {
            // Any one prefixed invoice counts as already seeded, so a partial earlier run is also
            // skipped.
            var exists = await db.Invoices.AnyAsync(i => i.CompanyId == request.CompanyId && i.Number.StartsWith(DocPrefix), ct);
            if (exists)
                return new { EmpresasSkipped = true, Message = "Pharma wholesale year demo already seeded." };
        }

        var taxRate = await db.TaxCodes.AsNoTracking().Where(t => t.CompanyId == request.CompanyId).Select(t => t.Rate).FirstOrDefaultAsync(ct);
        // With no tax code the query yields 0, so 0.14 is used instead.
        if (taxRate <= 0) taxRate = 0.14m;
        var customers = await db.Parties.AsNoTracking().Where(p => p.CompanyId == request.CompanyId && p.IsCustomer).Take(6).ToListAsync(ct);
        var suppliers = await db.Parties.AsNoTracking().Where(p => p.CompanyId == request.CompanyId && p.IsSupplier).Take(6).ToListAsync(ct);
        var products = await db.Products.AsNoTracking().Where(p => p.CompanyId == request.CompanyId).Take(6).ToListAsync(ct);
        // One missing master list skips the whole run and adds nothing.
        if (customers.Count == 0 || suppliers.Count == 0 || products.Count == 0)
            return new { EmpresasSkipped = true, Message = "Missing masters for pharma wholesale year demo." };

        // Anchored at 08:00 UTC on the 1st of now's month; start is 11 months earlier, so the
        // twelve months end with the current one.
        var anchor = new DateTimeOffset(now.Year, now.Month, 1, 8, 0, 0, TimeSpan.Zero);
        var start = anchor.AddMonths(-11);
        for (var m = 0; m < 12; m++)
        {
            // Progress runs from 15 for the first month to 92 for the twelfth.
            reportProgress?.Invoke(15 + m * 7, $"جملة أدوية — شهر {m + 1}/12");
            var month = start.AddMonths(m);
            var at = month.AddDays(14);
            var ix = m + 1;
            // Masters rotate by month index; with 4 customers, months 5 and 9 reuse the first.
            var customer = customers[m % customers.Count];
            var supplier = suppliers[m % suppliers.Count];
            var product = products[m % products.Count];
            // Month 1 sells 50 at 35 and buys at 24; month 12 sells 105 at 46 and buys 115 at 35.
            var qty = 50 + m * 5;
            var price = 35m + m;
            var costPrice = 24m + m;

            var salesId = Guid.NewGuid();
            var sales = new CommercialInvoice
            {
                Id = salesId, TenantId = request.TenantId, CompanyId = request.CompanyId, BranchId = request.BranchId,
                Direction = "Sales", Number = $"{DocPrefix}SA-{ix:00}", State = "Posted",
                PartyId = customer.Id, Currency = request.CurrencyCode, InvoiceDate = at, DueDate = at.AddDays(21),
                CostCenter = "PHARMA", CreatedAt = at, UpdatedAt = at,
                Lines = new List<CommercialInvoiceLine> { new()
                {
                    Id = Guid.NewGuid(), InvoiceId = salesId, LineNo = 1, ProductId = product.Id, Description = $"توزيع أدوية {ix:00}",
                    Quantity = qty, UnitPrice = price, TaxRate = taxRate
                } }
            };
            // Recalculate runs before Add so totals are set from the line before saving.
            InvoiceCalculator.Recalculate(sales);
            db.Invoices.Add(sales);

            var purchaseId = Guid.NewGuid();
            var purchase = new CommercialInvoice
            {
                Id = purchaseId, TenantId = request.TenantId, CompanyId = request.CompanyId, BranchId = request.BranchId,
                Direction = "Purchase", Number = $"{DocPrefix}PU-{ix:00}", State = "Posted",
                PartyId = supplier.Id, Currency = request.CurrencyCode, InvoiceDate = at.AddDays(-3), DueDate = at.AddDays(14),
                CostCenter = "PHARMA", CreatedAt = at, UpdatedAt = at,
                Lines = new List<CommercialInvoiceLine> { new()
                {
                    Id = Guid.NewGuid(), InvoiceId = purchaseId, LineNo = 1, ProductId = product.Id, Description = $"مشتريات أدوية {ix:00}",
                    Quantity = qty + 10, UnitPrice = costPrice, TaxRate = taxRate
                } }
            };
            InvoiceCalculator.Recalculate(purchase);
            db.Invoices.Add(purchase);
        }

        await db.SaveChangesAsync(ct);
        // Runs only after SaveChangesAsync, so the new invoices are already stored when it starts.
        await ActivityYearDemoAccountingLink.EnsureAsync(db, request, DocPrefix, ct);
        await OperatingActivitySeedScope.EnsureCompanyTaggedAsync(db, request, ct);
        return new { Seeded = true, DocPrefix, Months = 12 };
    }

    public static async Task ClearAsync(LanreRenDbContext db, Guid companyId, CancellationToken ct)
    {
        // Matches by company and number prefix only, so any invoice with that prefix is removed,
        // not just ones this seeder made.
        var invoices = await db.Invoices.Where(i => i.CompanyId == companyId && i.Number.StartsWith(DocPrefix)).ToListAsync(ct);
        db.Invoices.RemoveRange(invoices);
        await db.SaveChangesAsync(ct);
    }
}
