/*
 * Seeds a year of demo manufacturing trade for one company: twelve monthly pairs of posted
 * invoices, each pair a raw-material purchase and a finished-goods sale. EnsureAsync either clears
 * earlier demo rows (when forced) or stops if any exist. It then borrows up to four customers,
 * suppliers and products plus one VAT rate from existing company data. After saving all invoices
 * in one batch, it hands the shared prefix to the accounting-link and company-tagging steps.
 * ClearAsync finds the demo rows again by that same number prefix.
 */
using LanreRen.Core.Commercial;
using LanreRen.Core.Crm;
using LanreRen.Core.Inventory;
using LanreRen.Core.Tax;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

public static class ActivityManufacturingYearDemoPack
{
    /// <summary>
    /// Both the already-seeded check and ClearAsync match invoice numbers on this prefix, so every
    /// seeded number must start with it.
    /// </summary>
    public const string DocPrefix = "MFG-YD-";

    public static async Task<object> EnsureAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        DateTimeOffset now,
        bool force,
        CancellationToken ct,
        Action<int, string>? reportProgress = null)
    {
        // When force is set, old demo invoices are removed first, so numbers such as MFG-YD-RM-01
        // can be issued again; otherwise any match stops the run.
        if (force) await ClearAsync(db, request.CompanyId, ct);
        else if (await db.Invoices.AnyAsync(i => i.CompanyId == request.CompanyId && i.Number.StartsWith(DocPrefix), ct))
            return new { alreadySeeded = true, message = "Manufacturing year demo already seeded." };

        // This takes the rate of whichever tax code the query returns first. If the company has
        // none, FirstOrDefaultAsync gives 0 and the next line falls back to 0.14.
        var defaultVat = await db.TaxCodes.AsNoTracking()
            .Where(t => t.CompanyId == request.CompanyId)
            .Select(t => t.Rate)
            .FirstOrDefaultAsync(ct);
        if (defaultVat <= 0) defaultVat = 0.14m;

        var customers = await db.Parties.AsNoTracking()
            .Where(p => p.CompanyId == request.CompanyId && p.IsCustomer)
            .Take(4)
            .ToListAsync(ct);
        var suppliers = await db.Parties.AsNoTracking()
            .Where(p => p.CompanyId == request.CompanyId && p.IsSupplier)
            .Take(4)
            .ToListAsync(ct);
        var products = await db.Products.AsNoTracking()
            .Where(p => p.CompanyId == request.CompanyId)
            .Take(4)
            .ToListAsync(ct);

        // Each month picks a party and a product by index, so an empty list would make the modulo
        // below divide by zero.
        if (customers.Count == 0 || suppliers.Count == 0 || products.Count == 0)
            return new { alreadySeeded = true, message = "Missing masters for manufacturing year demo." };

        // The anchor is the first of the current month at 08:00 UTC. Starting eleven months back
        // makes the twelve months end with the current one.
        var anchor = new DateTimeOffset(now.Year, now.Month, 1, 8, 0, 0, TimeSpan.Zero);
        var start = anchor.AddMonths(-11);
        for (var m = 0; m < 12; m++)
        {
            // Progress runs from 15 at month 0 to 92 at month 11, in steps of 7.
            reportProgress?.Invoke(15 + m * 7, $"تصنيع — شهر {m + 1}/12");
            var monthStart = start.AddMonths(m);
            // Sales invoices fall on day 15 of each month. Purchases fall five days earlier, on
            // day 10.
            var invDate = monthStart.AddDays(14);
            var mIdx = m + 1;
            // With four customers, months 0, 4 and 8 use the same customer; a shorter list just
            // repeats sooner.
            var customer = customers[m % customers.Count];
            var supplier = suppliers[m % suppliers.Count];
            var product = products[m % products.Count];
            // For example, month 0 gives rawQty 20, fgQty 30, fgPrice 450 and rawPrice 180. Month
            // 11 gives 42, 52, 670 and 268.
            var rawQty = 20 + m * 2;
            var fgQty = rawQty + 10;
            var fgPrice = 450m + m * 20;
            var rawPrice = 180m + m * 8;

            var rmId = Guid.NewGuid();
            var rm = new CommercialInvoice
            {
                Id = rmId,
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Direction = "Purchase",
                Number = $"{DocPrefix}RM-{mIdx:00}",
                State = "Posted",
                PartyId = supplier.Id,
                Currency = request.CurrencyCode,
                InvoiceDate = invDate.AddDays(-5),
                DueDate = invDate.AddDays(15),
                CostCenter = "PROD",
                CreatedAt = invDate,
                UpdatedAt = invDate,
                Lines = new List<CommercialInvoiceLine>
                {
                    new CommercialInvoiceLine
                    {
                        Id = Guid.NewGuid(), InvoiceId = rmId, LineNo = 1,
                        ProductId = product.Id,
                        Description = $"مواد خام {mIdx:00}",
                        Quantity = fgQty, UnitPrice = rawPrice, TaxRate = defaultVat
                    }
                }
            };
            // The totals are recalculated from the line before the invoice is added.
            InvoiceCalculator.Recalculate(rm);
            db.Invoices.Add(rm);

            var fgId = Guid.NewGuid();
            var fg = new CommercialInvoice
            {
                Id = fgId,
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Direction = "Sales",
                Number = $"{DocPrefix}FG-{mIdx:00}",
                State = "Posted",
                PartyId = customer.Id,
                Currency = request.CurrencyCode,
                InvoiceDate = invDate,
                DueDate = invDate.AddDays(30),
                CostCenter = "PROD",
                CreatedAt = invDate,
                UpdatedAt = invDate,
                Lines = new List<CommercialInvoiceLine>
                {
                    new CommercialInvoiceLine
                    {
                        Id = Guid.NewGuid(), InvoiceId = fgId, LineNo = 1,
                        ProductId = product.Id,
                        Description = $"منتج تام {mIdx:00}",
                        Quantity = rawQty, UnitPrice = fgPrice, TaxRate = defaultVat
                    }
                }
            };
            InvoiceCalculator.Recalculate(fg);
            db.Invoices.Add(fg);
        }

        // All 24 invoices are saved in one call. The linking step that follows finds them by
        // DocPrefix, so it must run after this save.
        await db.SaveChangesAsync(ct);
        await ActivityYearDemoAccountingLink.EnsureAsync(db, request, DocPrefix, ct);
        await OperatingActivitySeedScope.EnsureCompanyTaggedAsync(db, request, ct);
        return new { alreadySeeded = true, prefix = DocPrefix, months = 12 };
    }

    public static async Task ClearAsync(LanreRenDbContext db, Guid companyId, CancellationToken ct)
    {
        // Clearing matches the same company and prefix test that EnsureAsync uses, so it touches
        // no other invoices.
        var invoices = await db.Invoices
            .Where(i => i.CompanyId == companyId && i.Number.StartsWith(DocPrefix))
            .ToListAsync(ct);
        db.Invoices.RemoveRange(invoices);
        await db.SaveChangesAsync(ct);
    }
}
