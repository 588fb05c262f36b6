/*
 * Seeds a year of automotive demo activity for one company: a monthly installment car sale with
 * its posted sales invoice and receipt, plus rental contracts, vehicle events, CRM leads and truck
 * trips. EnsureAsync first runs the base automotive pack to get a customer and vehicles. It then
 * builds twelve months of records in the change tracker and writes them with one SaveChangesAsync.
 * Every record carries DocPrefix in its number, or in Notes for vehicle events. The duplicate
 * check and ClearAsync both rely on that prefix to find earlier demo rows.
 */
using LanreRen.Core.Automotive;
using LanreRen.Core.Commercial;
using LanreRen.Core.Crm;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

/// <summary>
/// بيانات تجريبية موسعة — سنة كاملة لعمليات السيارات (معرض، إيجار، شاحنات، تمويل).
/// </summary>
public static class ActivityAutomotiveYearDemoPack
{
    /// <summary>
    /// The prefix is the only link between seeded rows and the duplicate check and cleanup.
    /// Changing it leaves earlier demo rows that neither one will find.
    /// </summary>
    public const string DocPrefix = "AUT-YD-";

    /// <summary>
    /// Returns an anonymous object: either skipped with a reason, or orders and docPrefix.
    /// reportProgress gets 15 + month * 7, so it runs from 15 to 92 across the loop.
    /// </summary>
    public static async Task<object> EnsureAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        DateTimeOffset now,
        bool force,
        CancellationToken ct,
        Action<int, string>? reportProgress = null)
    {
        if (!AutomotiveCapability.IsLive(request.IndustryCode))
            return new { skipped = true, reason = "Automotive module not live for this activity." };

        // With force, earlier prefixed rows are deleted at once by ClearAsync. Without force, one
        // prefixed invoice is enough to skip. Only invoices are checked, so other prefixed rows
        // alone do not block a reseed.
        if (force)
            await ClearAsync(db, request.CompanyId, ct);
        else if (await db.Invoices.AnyAsync(
                     i => i.CompanyId == request.CompanyId && i.Number.StartsWith(DocPrefix),
                     ct))
            return new { skipped = true, reason = "Automotive year demo already seeded." };

        // Must run before the lookups below, which need the customer party and vehicles that this
        // base pack supplies.
        await ActivityAutomotiveDemoPack.EnsureAsync(db, request, now, ct);

        // There is no OrderBy, so the database decides which customer comes first. Every document
        // below uses this single party.
        var customer = await db.Parties.FirstOrDefaultAsync(
            p => p.CompanyId == request.CompanyId && p.IsCustomer,
            ct);
        var vehicles = await db.AutomotiveVehicles
            .Where(v => v.CompanyId == request.CompanyId)
            .ToListAsync(ct);
        if (customer is null || vehicles.Count == 0)
            return new { skipped = true, reason = "Missing automotive masters." };

        // The three lists are filtered on exact string values and may overlap. A truck with
        // UsageMode "Rental" appears in both rental and trucks.
        var showroom = vehicles.Where(v => v.UsageMode == "ShowroomSale").ToList();
        var rental = vehicles.Where(v => v.UsageMode == "Rental").ToList();
        var trucks = vehicles.Where(v => v.VehicleClass == "Truck").ToList();
        var vatRate = 0.14m;
        // The first day of the month eleven months before now's month, at 09:00 UTC. Month 11 of
        // the loop is therefore now's own month. Example: if now falls in month 3, the loop starts
        // in month 4 of the prior year. The offset of now is dropped.
        var start = new DateTimeOffset(now.Year, now.Month, 1, 9, 0, 0, TimeSpan.Zero).AddMonths(-11);

        for (var month = 0; month < 12; month++)
        {
            reportProgress?.Invoke(15 + month * 7, $"معرض سيارات — شهر {month + 1}/12");
            var monthStart = start.AddMonths(month);
            // Every document in a month is dated the 11th, which is day 1 plus ten days.
            var deliveryDate = monthStart.AddDays(10);
            // Month number 1 to 12, written with two digits in document numbers, for example
            // AUT-YD-INV-01.
            var docMonth = month + 1;

            if (showroom.Count > 0)
            {
                // Round-robin pick. With fewer than twelve showroom vehicles the same vehicle gets
                // several contracts, and the last month's status assignment wins.
                var unit = showroom[month % showroom.Count];
                // continue skips the rest of this month entirely, so the rental, event, lead and
                // truck trip for that month are skipped as well.
                if (unit.ProductId is not Guid productId) continue;
                // Falls back to 500,000 when ListPrice is zero or negative.
                var cash = unit.ListPrice > 0 ? unit.ListPrice : 500_000m;
                // 25% down payment. For 500,000 that is 125,000, leaving 375,000 to be financed
                // over 24 months at 16.
                var down = Math.Round(cash * 0.25m, 2);
                var contract = new AutomotiveInstallmentContract
                {
                    Id = Guid.NewGuid(),
                    TenantId = request.TenantId,
                    CompanyId = request.CompanyId,
                    BranchId = request.BranchId,
                    Number = $"{DocPrefix}INS-{docMonth:00}",
                    PartyId = customer.Id,
                    VehicleId = unit.Id,
                    VehiclePrice = cash,
                    DownPayment = down,
                    TermMonths = 24,
                    AnnualInterestRate = 16m,
                    ContractDate = deliveryDate,
                    FirstDueDate = deliveryDate.AddMonths(1),
                    State = month < 10 ? "Active" : "Completed",
                    CreatedAt = deliveryDate,
                    Lines = AutomotiveOps.BuildInstallmentSchedule(cash - down, 24, 16m, deliveryDate.AddMonths(1)),
                };
                var paidToDate = 0m;
                if (month < 10)
                {
                    // Months 0 to 9 stay Active and pay the first (month % 6) + 1 installments.
                    // Month 0 pays 1, month 5 pays 6, month 6 pays 1 again, and month 9 pays 4.
                    // TotalDue - PaidAmount counts only what was still open on each line.
                    foreach (var line in contract.Lines.Take((month % 6) + 1))
                    {
                        paidToDate += line.TotalDue - line.PaidAmount;
                        line.PaidAmount = line.TotalDue;
                        line.State = "Paid";
                    }
                }
                else
                {
                    // Months 10 and 11 are Completed, so all 24 lines are marked paid.
                    foreach (var line in contract.Lines)
                    {
                        paidToDate += line.TotalDue - line.PaidAmount;
                        line.PaidAmount = line.TotalDue;
                        line.State = "Paid";
                    }
                }

                // Only tracked here. contract.InvoiceId is set further down, and that still
                // reaches the database because nothing is saved until after the loop.
                db.AutomotiveInstallmentContracts.Add(contract);

                var invoiceId = Guid.NewGuid();
                // The invoice line bills the full cash price with 14% tax. Its payment schedules
                // copy the installment lines one for one, with the same LineNo, due date and
                // TotalDue.
                var invoice = new CommercialInvoice
                {
                    Id = invoiceId,
                    TenantId = request.TenantId,
                    CompanyId = request.CompanyId,
                    BranchId = request.BranchId,
                    Direction = "Sales",
                    Number = $"{DocPrefix}INV-{docMonth:00}",
                    State = "Posted",
                    PartyId = customer.Id,
                    Currency = request.CurrencyCode,
                    InvoiceDate = deliveryDate,
                    DueDate = deliveryDate.AddMonths(1),
                    ExternalReference = contract.Number,
                    Notes = $"بيع سيارة بالتقسيط — {unit.Make} {unit.Model}",
                    CreatedAt = deliveryDate,
                    UpdatedAt = deliveryDate,
                    Lines =
                    [
                        new CommercialInvoiceLine
                        {
                            Id = Guid.NewGuid(),
                            InvoiceId = invoiceId,
                            LineNo = 1,
                            ProductId = unit.ProductId!.Value,
                            Description = $"{unit.Make} {unit.Model}",
                            Quantity = 1m,
                            UnitPrice = cash,
                            TaxRate = vatRate,
                        },
                    ],
                    PaymentSchedules = contract.Lines.Select(l => new CommercialInvoicePaymentSchedule
                    {
                        Id = Guid.NewGuid(),
                        InvoiceId = invoiceId,
                        LineNo = l.LineNo,
                        DueDate = l.DueDate,
                        Amount = l.TotalDue,
                        Notes = $"قسط {l.LineNo}",
                    }).ToList(),
                };
                // Runs before PaidAmount and OutstandingAmount are assigned below, so those
                // assignments override whatever values it leaves on them.
                InvoiceCalculator.Recalculate(invoice);
                // No receipt is created when the paid lines had nothing open, for example when
                // every TotalDue was zero.
                if (paidToDate > 0m)
                {
                    invoice.PaidAmount = paidToDate;
                    // Clamped at zero when the installments paid exceed the invoice's rounded
                    // total.
                    invoice.OutstandingAmount = Math.Max(0m, invoice.RoundedTotal - paidToDate);
                    var paymentId = Guid.NewGuid();
                    // One receipt per month covers all paid installments. It is dated 14 days
                    // after delivery and allocated in full to this invoice only.
                    db.Payments.Add(new CommercialPayment
                    {
                        Id = paymentId,
                        TenantId = request.TenantId,
                        CompanyId = request.CompanyId,
                        BranchId = request.BranchId,
                        Number = $"{DocPrefix}RCP-{docMonth:00}",
                        Direction = "Receive",
                        State = "Posted",
                        PartyId = customer.Id,
                        Amount = paidToDate,
                        Currency = request.CurrencyCode,
                        Method = "BankTransfer",
                        AccountCode = "1110",
                        PaidAt = deliveryDate.AddDays(14),
                        CreatedAt = deliveryDate.AddDays(14),
                        UpdatedAt = deliveryDate.AddDays(14),
                        Allocations =
                        [
                            new PaymentAllocation
                            {
                                Id = Guid.NewGuid(),
                                PaymentId = paymentId,
                                InvoiceId = invoiceId,
                                Amount = paidToDate,
                            },
                        ],
                    });
                }

                db.Invoices.Add(invoice);
                contract.InvoiceId = invoiceId;
                // Only month 11 leaves its vehicle Available. Every earlier month marks its
                // vehicle Sold.
                unit.Status = month < 11 ? "Sold" : "Available";
                unit.UpdatedAt = deliveryDate;
            }

            // Even months only, which gives six contracts at months 0, 2, 4, 6, 8 and 10.
            if (rental.Count > 0 && month % 2 == 0)
            {
                var car = rental[month % rental.Count];
                db.AutomotiveRentalContracts.Add(new AutomotiveRentalContract
                {
                    Id = Guid.NewGuid(),
                    TenantId = request.TenantId,
                    CompanyId = request.CompanyId,
                    BranchId = request.BranchId,
                    Number = $"{DocPrefix}RNT-{docMonth:00}",
                    PartyId = customer.Id,
                    VehicleId = car.Id,
                    StartDate = deliveryDate,
                    ExpectedEndDate = deliveryDate.AddDays(7),
                    ActualEndDate = month % 4 == 0 ? deliveryDate.AddDays(7) : null,
                    DailyRate = 900m,
                    WeeklyRate = 5_500m,
                    MileageLimitKm = 350,
                    ExtraKmRate = 3m,
                    DepositAmount = 4_000m,
                    DepositHeld = 4_000m,
                    StartOdometerKm = car.OdometerKm,
                    State = month % 4 == 0 ? "Closed" : "Active",
                    CreatedAt = deliveryDate,
                });
                car.Status = month % 4 == 0 ? "Available" : "OnRent";
                car.UpdatedAt = deliveryDate;
            }

            // Months 0, 4 and 8 only. Months 0 and 8 record a TestDrive and month 4 records an
            // Inspection. The prefix goes into Notes, which is what ClearAsync matches on for
            // events.
            if (month % 4 == 0 && showroom.Count > 0)
            {
                db.AutomotiveVehicleEvents.Add(new AutomotiveVehicleEvent
                {
                    Id = Guid.NewGuid(),
                    TenantId = request.TenantId,
                    CompanyId = request.CompanyId,
                    BranchId = request.BranchId,
                    VehicleId = showroom[month % showroom.Count].Id,
                    EventType = month % 8 == 0 ? "TestDrive" : "Inspection",
                    OccurredAt = deliveryDate,
                    PartyId = customer.Id,
                    Notes = $"{DocPrefix}EVT-{docMonth:00}",
                });
            }

            // Four leads, at months 0, 3, 6 and 9. Only month 9's lead is Converted.
            if (month % 3 == 0)
            {
                var leadId = Guid.NewGuid();
                db.CrmLeads.Add(new CrmLead
                {
                    Id = leadId,
                    TenantId = request.TenantId,
                    CompanyId = request.CompanyId,
                    BranchId = request.BranchId,
                    Number = $"{DocPrefix}LEAD-{docMonth:00}",
                    Title = $"استفسار شهر {docMonth}",
                    PartyId = customer.Id,
                    State = month < 9 ? "Open" : "Converted",
                    CreatedAt = deliveryDate,
                    UpdatedAt = deliveryDate,
                });
            }

            // One trip every month. Load, freight and fuel grow with the month. Month 11 carries
            // 26 tons, earns 36,500 freight and costs 6,200 fuel.
            if (trucks.Count > 0)
            {
                var truck = trucks[month % trucks.Count];
                db.AutomotiveTruckTrips.Add(new AutomotiveTruckTrip
                {
                    Id = Guid.NewGuid(),
                    TenantId = request.TenantId,
                    CompanyId = request.CompanyId,
                    BranchId = request.BranchId,
                    Number = $"{DocPrefix}TRP-{docMonth:00}",
                    VehicleId = truck.Id,
                    CustomerPartyId = customer.Id,
                    RouteFrom = "القاهرة",
                    RouteTo = month % 2 == 0 ? "الإسكندرية" : "العاشر",
                    LoadDescription = "بضائع عامة",
                    LoadWeightTon = 15 + month,
                    DepartureAt = deliveryDate,
                    ArrivalAt = deliveryDate.AddHours(6),
                    FreightRevenue = 20_000m + month * 1_500m,
                    FuelCost = 4_000m + month * 200m,
                    TollCost = 700m,
                    DriverAllowance = 900m,
                    State = "Settled",
                    CreatedAt = deliveryDate,
                });
            }
        }

        // A single save for everything built in the loop. Any deletes made by ClearAsync were
        // already executed on their own, so a failure here leaves the old demo rows removed and no
        // new ones written.
        await db.SaveChangesAsync(ct);
        await OperatingActivitySeedScope.EnsureCompanyTaggedAsync(db, request, ct);
        // Reports 12 even when months were skipped by the continue above.
        return new { orders = 12, docPrefix = DocPrefix };
    }

    /// <summary>
    /// Deletes prefixed demo rows in an order that removes dependent rows before the rows they
    /// point to. Each ExecuteDeleteAsync runs straight against the database, bypassing the change
    /// tracker.
    /// </summary>
    private static async Task ClearAsync(LanreRenDbContext db, Guid companyId, CancellationToken ct)
    {
        var invoiceIds = await db.Invoices
            .Where(i => i.CompanyId == companyId && i.Number.StartsWith(DocPrefix))
            .Select(i => i.Id)
            .ToListAsync(ct);
        if (invoiceIds.Count > 0)
        {
            // Payments are found through their allocations to prefixed invoices. Every allocation
            // of those payments is then deleted, including any to invoices without the prefix.
            var paymentIds = await db.PaymentAllocations
                .Where(a => invoiceIds.Contains(a.InvoiceId))
                .Select(a => a.PaymentId)
                .Distinct()
                .ToListAsync(ct);
            if (paymentIds.Count > 0)
            {
                await db.PaymentAllocations
                    .Where(a => paymentIds.Contains(a.PaymentId))
                    .ExecuteDeleteAsync(ct);
                await db.Payments
                    .Where(p => paymentIds.Contains(p.Id))
                    .ExecuteDeleteAsync(ct);
            }

            await db.InvoicePaymentSchedules
                .Where(s => invoiceIds.Contains(s.InvoiceId))
                .ExecuteDeleteAsync(ct);
            await db.Invoices
                .Where(i => invoiceIds.Contains(i.Id))
                .ExecuteDeleteAsync(ct);
        }

        // Installment lines have no number of their own, so they are matched through a prefixed
        // parent contract. This has to run before the contracts are deleted.
        await db.AutomotiveInstallmentLines
            .Where(l => db.AutomotiveInstallmentContracts.Any(
                c => c.Id == l.ContractId && c.CompanyId == companyId && c.Number.StartsWith(DocPrefix)))
            .ExecuteDeleteAsync(ct);
        await db.AutomotiveInstallmentContracts
            .Where(c => c.CompanyId == companyId && c.Number.StartsWith(DocPrefix))
            .ExecuteDeleteAsync(ct);
        // Rental charges are matched the same way through their parent rental contract before
        // those contracts are removed.
        await db.AutomotiveRentalCharges
            .Where(c => db.AutomotiveRentalContracts.Any(
                r => r.Id == c.ContractId && r.CompanyId == companyId && r.Number.StartsWith(DocPrefix)))
            .ExecuteDeleteAsync(ct);
        await db.AutomotiveRentalContracts
            .Where(c => c.CompanyId == companyId && c.Number.StartsWith(DocPrefix))
            .ExecuteDeleteAsync(ct);
        await db.AutomotiveTruckTrips
            .Where(t => t.CompanyId == companyId && t.Number.StartsWith(DocPrefix))
            .ExecuteDeleteAsync(ct);
        // Events store the prefix in Notes. A null Notes value is treated as an empty string and
        // never matches.
        await db.AutomotiveVehicleEvents
            .Where(e => e.CompanyId == companyId && (e.Notes ?? "").StartsWith(DocPrefix))
            .ExecuteDeleteAsync(ct);
        await db.CrmLeads
            .Where(l => l.CompanyId == companyId && l.Number.StartsWith(DocPrefix))
            .ExecuteDeleteAsync(ct);
    }
}
