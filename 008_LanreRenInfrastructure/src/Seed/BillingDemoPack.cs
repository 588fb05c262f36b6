/*
 * Seeds a fixed set of posted demo sales and purchase invoices, with payments, for one company,
 * using its existing customers, suppliers and products. A lookup on the invoice number prefix
 * makes the pack run once per company. CreateInvoice builds each invoice and works out its totals
 * and paid amount. AddPayment then adds a payment allocated in full to that invoice when some of
 * it is paid. Everything is saved together at the end.
 */
using LanreRen.Core.Commercial;
using LanreRen.Core.Crm;
using LanreRen.Core.Inventory;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

public static class BillingDemoPack
{
    /// <summary>
    /// Used for both invoice and payment numbers, but only invoice numbers are checked to decide
    /// whether the pack already exists.
    /// </summary>
    public const string DocumentPrefix = "BILL-DEMO-";

    public static async Task EnsureAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        DateTimeOffset now,
        CancellationToken ct)
    {
        if (await db.Invoices.AnyAsync(i =>
                i.CompanyId == request.CompanyId && i.Number.StartsWith(DocumentPrefix), ct))
            return;

        // Parties and products are taken in Code order, so the same records are picked on each run
        // over the same data.
        var customers = await db.Parties
            .Where(p => p.CompanyId == request.CompanyId && p.IsCustomer)
            .OrderBy(p => p.Code)
            .Take(12)
            .ToListAsync(ct);
        var suppliers = await db.Parties
            .Where(p => p.CompanyId == request.CompanyId && p.IsSupplier)
            .OrderBy(p => p.Code)
            .Take(6)
            .ToListAsync(ct);
        var products = await db.Products
            .Where(p => p.CompanyId == request.CompanyId)
            .OrderBy(p => p.Code)
            .Take(12)
            .ToListAsync(ct);
        // Each loop cycles through its list with a modulo, so one customer, one supplier and one
        // product are enough.
        if (customers.Count == 0 || suppliers.Count == 0 || products.Count == 0)
            return;

        var activityCode = OperatingActivitySeedScope.ResolveCode(request.IndustryCode);

        for (var i = 0; i < 12; i++)
        {
            var customer = customers[i % customers.Count];
            var product = products[i % products.Count];
            // Sales dates run every 3 days from 45 to 12 days before now. Quantity cycles 1 to 4,
            // unit price rises from 250 to 635, and paid ratios cycle 0, 0.5, 1.
            var date = now.AddDays(-45 + i * 3);
            var invoice = CreateInvoice(request, activityCode, customer, product,
                $"{DocumentPrefix}S-{i + 1:000}", "Sales", date,
                quantity: 1 + (i % 4), unitPrice: 250 + i * 35,
                paidRatio: i % 3 == 0 ? 0 : i % 3 == 1 ? 0.5m : 1m);
            db.Invoices.Add(invoice);
            // Receipts are dated 7 days after the invoice and numbered from i + 1. Unpaid invoices
            // (i = 0, 3, 6, 9) get none, so R-001, R-004, R-007 and R-010 are never created.
            AddPayment(db, request, activityCode, customer, invoice, date.AddDays(7), "Receive", i + 1);
        }

        for (var i = 0; i < 6; i++)
        {
            var supplier = suppliers[i % suppliers.Count];
            // The +3 offset starts purchases on a different product than sales; with 12 products,
            // purchase 0 uses product 3.
            var product = products[(i + 3) % products.Count];
            // Purchase dates run every 5 days from 42 to 17 days before now. Purchases 0 and 3
            // stay unpaid and the rest are paid in full.
            var date = now.AddDays(-42 + i * 5);
            var invoice = CreateInvoice(request, activityCode, supplier, product,
                $"{DocumentPrefix}P-{i + 1:000}", "Purchase", date,
                quantity: 2 + i, unitPrice: 180 + i * 25,
                paidRatio: i % 3 == 0 ? 0 : 1m);
            db.Invoices.Add(invoice);
            // Supplier payments are numbered from 100, so only V-101, V-102, V-104 and V-105 are
            // created.
            AddPayment(db, request, activityCode, supplier, invoice, date.AddDays(10), "Pay", 100 + i);
        }

        await db.SaveChangesAsync(ct);
    }

    private static CommercialInvoice CreateInvoice(
        CompanyProvisionRequest request,
        string activityCode,
        Party party,
        Product product,
        string number,
        string direction,
        DateTimeOffset date,
        decimal quantity,
        decimal unitPrice,
        decimal paidRatio)
    {
        var invoiceId = Guid.NewGuid();
        // Sales invoices are due in 30 days and purchases in 21. The single line carries a 15% tax
        // rate and draws from the product's default warehouse.
        var invoice = new CommercialInvoice
        {
            Id = invoiceId,
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            BranchId = request.BranchId,
            ActivityCode = activityCode,
            Direction = direction,
            PartyId = party.Id,
            Number = number,
            State = "Posted",
            Currency = request.CurrencyCode,
            InvoiceDate = date,
            DueDate = date.AddDays(direction == "Sales" ? 30 : 21),
            PaymentTerms = direction == "Sales" ? "Net30" : "Net21",
            PaymentMethod = "BankTransfer",
            CostCenter = direction == "Sales" ? "SALES" : "PURCHASE",
            CreatedAt = date,
            UpdatedAt = date,
            Lines =
            [
                new CommercialInvoiceLine
                {
                    Id = Guid.NewGuid(),
                    InvoiceId = invoiceId,
                    ProductId = product.Id,
                    Description = product.Name,
                    Quantity = quantity,
                    UnitPrice = unitPrice,
                    TaxRate = 0.15m,
                    WarehouseId = product.DefaultWarehouseId
                }
            ]
        };
        // The first pass fills RoundedTotal, from which the paid amount is taken; the second pass
        // runs with PaidAmount set. Rounding is to two places away from zero, so half of 100.01
        // (50.005) becomes 50.01.
        InvoiceCalculator.Recalculate(invoice);
        invoice.PaidAmount = decimal.Round(invoice.RoundedTotal * paidRatio, 2, MidpointRounding.AwayFromZero);
        InvoiceCalculator.Recalculate(invoice);
        return invoice;
    }

    private static void AddPayment(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        string activityCode,
        Party party,
        CommercialInvoice invoice,
        DateTimeOffset paidAt,
        string direction,
        int sequence)
    {
        // A zero paid amount (paidRatio 0) means no payment row is added.
        if (invoice.PaidAmount <= 0) return;
        var paymentId = Guid.NewGuid();
        // Receipts use R numbers and account 1110, and supplier payments use V and 2110. The
        // single allocation places the whole amount against the one invoice.
        db.Payments.Add(new CommercialPayment
        {
            Id = paymentId,
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            BranchId = request.BranchId,
            ActivityCode = activityCode,
            Number = $"{DocumentPrefix}{(direction == "Receive" ? "R" : "V")}-{sequence:000}",
            Direction = direction,
            State = "Posted",
            PartyId = party.Id,
            Amount = invoice.PaidAmount,
            Currency = request.CurrencyCode,
            Method = "BankTransfer",
            AccountCode = direction == "Receive" ? "1110" : "2110",
            PaidAt = paidAt,
            CreatedAt = paidAt,
            UpdatedAt = paidAt,
            Allocations =
            [
                new PaymentAllocation
                {
                    Id = Guid.NewGuid(),
                    PaymentId = paymentId,
                    InvoiceId = invoice.Id,
                    Amount = invoice.PaidAmount
                }
            ]
        });
    }
}
