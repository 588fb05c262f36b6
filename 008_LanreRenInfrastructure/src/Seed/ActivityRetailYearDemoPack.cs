/*
 * Builds a year of retail sales for one company: for each of the last twelve months it adds one
 * posted sales invoice and one paid POS order, then saves and hands off to the accounting-link and
 * company-tagging steps. Every document number starts with RTL-YD-, and that prefix is used both
 * to detect an earlier run and, when force is set, to delete the earlier run first through
 * ClearAsync. Customers, products and a tax rate come from masters that already exist; if there
 * are no customers or no products, it skips without writing.
 */
using LanreRen.Core.Commercial;
using LanreRen.Core.Crm;
using LanreRen.Core.Inventory;
using LanreRen.Core.Pos;
using LanreRen.Core.Tax;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

/// <summary>
/// 12 شهراً من حركة مبيعات تجزئة (فواتير + POS) فوق جذع شجرة الحسابات — تجربة «إقفال السنة» في تجزئة.
/// </summary>
public static class ActivityRetailYearDemoPack
{
    /// <summary>
    /// This prefix drives the seeded check, ClearAsync and every invoice and POS number.
    /// </summary>
    public const string DocPrefix = "RTL-YD-";

    public static async Task<object> EnsureAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        DateTimeOffset now,
        bool force,
        CancellationToken ct,
        Action<int, string>? reportProgress = null)
    {
        // Clearing runs before the existence check, so with force set the check below finds
        // nothing and the year is rebuilt.
        if (force)
        {
            await ClearAsync(db, request.CompanyId, ct);
        }

        // Only invoices are checked, so POS orders left without their invoices would not stop a
        // reseed and could collide on number.
        if (await db.Invoices.AnyAsync(i => i.CompanyId == request.CompanyId && i.Number.StartsWith(DocPrefix), ct))
        {
            return new { skipped = true, reason = "Retail year demo already seeded." };
        }

        // With no tax code row, FirstOrDefaultAsync returns 0 for the decimal, and so does a zero
        // rate; either case falls back to 0.14. No ordering is applied, so with several codes
        // whichever row comes back first is used.
        var taxRate = await db.TaxCodes.AsNoTracking()
            .Where(t => t.CompanyId == request.CompanyId)
            .Select(t => t.Rate)
            .FirstOrDefaultAsync(ct);
        if (taxRate <= 0)
        {
            taxRate = 0.14m;
        }

        // Up to four customers and four products are loaded, then rotated by month index: with 3
        // customers, months 1 and 4 use the first one.
        var parties = await db.Parties.AsNoTracking()
            .Where(p => p.CompanyId == request.CompanyId && p.IsCustomer)
            .Take(4)
            .ToListAsync(ct);
        var products = await db.Products.AsNoTracking()
            .Where(p => p.CompanyId == request.CompanyId)
            .Take(4)
            .ToListAsync(ct);
        if (parties.Count == 0 || products.Count == 0)
        {
            return new { skipped = true, reason = "Missing masters for retail year demo." };
        }

        // The anchor is the first of the current month at 08:00 with offset zero, and firstMonth
        // is 11 months earlier. The loop therefore covers eleven past months plus the current one.
        var anchorMonth = new DateTimeOffset(now.Year, now.Month, 1, 8, 0, 0, TimeSpan.Zero);
        var firstMonth = anchorMonth.AddMonths(-11);

        for (var m = 0; m < 12; m++)
        {
            // Progress runs from 15 for the first month to 92 for the twelfth (15 + 11 × 7).
            reportProgress?.Invoke(15 + m * 7, $"تجزئة — شهر {m + 1}/12");

            var monthStart = firstMonth.AddMonths(m);
            // Each document is dated the 15th of its month at 08:00.
            var postedAt = monthStart.AddDays(14);
            var monthIndex = m + 1;

            var party = parties[m % parties.Count];
            var product = products[m % products.Count];
            // Quantity grows from 5 to 16 and unit price from 85 to 217 (85 + 11 × 12), so monthly
            // revenue rises across the year.
            var qty = 5 + m;
            var unitPrice = 85m + m * 12m;

            var invoiceId = Guid.NewGuid();
            // Numbers run SA-01 to SA-12 after the prefix; DueDate is seven days after the invoice
            // date.
            var invoice = new CommercialInvoice
            {
                Id = invoiceId,
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Direction = "Sales",
                Number = $"{DocPrefix}SA-{monthIndex:00}",
                State = "Posted",
                PartyId = party.Id,
                Currency = request.CurrencyCode,
                InvoiceDate = postedAt,
                DueDate = postedAt.AddDays(7),
                CostCenter = "RETAIL",
                CreatedAt = postedAt,
                UpdatedAt = postedAt,
                Lines =
                [
                    new CommercialInvoiceLine
                    {
                        Id = Guid.NewGuid(),
                        InvoiceId = invoiceId,
                        LineNo = 1,
                        ProductId = product.Id,
                        Description = $"مبيعات تجزئة {monthIndex:00}",
                        Quantity = qty,
                        UnitPrice = unitPrice,
                        TaxRate = taxRate,
                    },
                ],
            };
            // Recalculate is called after the lines are set and before Add, so the invoice is
            // stored with whatever it derives from those lines.
            InvoiceCalculator.Recalculate(invoice);
            db.Invoices.Add(invoice);

            var orderId = Guid.NewGuid();
            // Number and ClientTxnId share the same value. The order is stamped two hours after
            // the invoice, and its quantity cycles 2, 3, 4 through m % 3.
            var order = new PosOrder
            {
                Id = orderId,
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Number = $"{DocPrefix}POS-{monthIndex:00}",
                ClientTxnId = $"{DocPrefix}POS-{monthIndex:00}",
                OrderType = "Quick",
                State = "Paid",
                Currency = request.CurrencyCode,
                CreatedAt = postedAt.AddHours(2),
                UpdatedAt = postedAt.AddHours(2),
                Lines =
                [
                    new PosOrderLine
                    {
                        Id = Guid.NewGuid(),
                        OrderId = orderId,
                        ProductId = product.Id,
                        Description = $"نقطة بيع {monthIndex:00}",
                        Quantity = 2 + m % 3,
                        UnitPrice = unitPrice,
                        TaxRate = taxRate,
                    },
                ],
            };
            PosOrderCalculator.Recalculate(order);
            db.PosOrders.Add(order);
        }

        // The documents are saved first; the two steps that follow receive only the request and
        // the prefix, not these entities.
        await db.SaveChangesAsync(ct);

        await ActivityYearDemoAccountingLink.EnsureAsync(db, request, DocPrefix, ct);

        await OperatingActivitySeedScope.EnsureCompanyTaggedAsync(db, request, ct);

        return new { seeded = true, prefix = DocPrefix, invoices = 12 };
    }

    /// <summary>
    /// Removes this company's POS orders and invoices whose numbers start with the prefix and saves
    /// at once. It is called from EnsureAsync before the existence check, and it is public for
    /// outside callers.
    /// </summary>
    public static async Task ClearAsync(LanreRenDbContext db, Guid companyId, CancellationToken ct)
    {
        var pos = await db.PosOrders
            .Where(o => o.CompanyId == companyId && o.Number.StartsWith(DocPrefix))
            .ToListAsync(ct);
        db.PosOrders.RemoveRange(pos);

        var invs = await db.Invoices
            .Where(i => i.CompanyId == companyId && i.Number.StartsWith(DocPrefix))
            .ToListAsync(ct);
        db.Invoices.RemoveRange(invs);
        await db.SaveChangesAsync(ct);
    }
}
