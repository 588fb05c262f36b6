/*
 * Seeds one company with a linked set of automotive demo records: seven vehicles with matching
 * stock products, a converted CRM lead and its opportunity, an installment contract, a rental
 * contract, two truck trips, a reservation, a test-drive event and fleet assets for qualifying
 * vehicles. EnsureAsync returns a skipped result as soon as any vehicle code for the company
 * starts with the prefix, so repeated calls stop early. Warehouses are fetched or created and
 * saved at once. Everything else is staged on the same context and written by one SaveChangesAsync
 * at the end. Later records pick vehicles by list position, so the order of the seeding calls
 * matters.
 */
using LanreRen.Core.Automotive;
using LanreRen.Core.Crm;
using LanreRen.Core.Inventory;
using LanreRen.Core.Masters;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

/// <summary>
/// Demo data for automotive activities (showroom, rental, installments, trucking, fleet).
/// Batch #<c>AM-</c>.
/// </summary>
public static class ActivityAutomotiveDemoPack
{
    /// <summary>
    /// Every vehicle code seeded below starts with this prefix, and the existence check relies on
    /// it, so changing the prefix or those codes breaks re-run detection.
    /// </summary>
    public const string Prefix = "AM-";

    public static async Task<object> EnsureAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        DateTimeOffset now,
        CancellationToken ct)
    {
        // Any matching vehicle counts as "already seeded", even if the pack's other records are
        // absent.
        var exists = await db.AutomotiveVehicles.AnyAsync(
            v => v.CompanyId == request.CompanyId && v.Code.StartsWith(Prefix), ct);
        if (exists)
        {
            return new { Skipped = true, Reason = "already_seeded" };
        }

        // Both yards get kind "Showroom". They are saved before the customer check, so a missing
        // customer still leaves these warehouses created.
        var showroom = await EnsureWarehouseAsync(db, request, "SHOW-CARS", "معرض السيارات", "Showroom", ct);
        var rentalYard = await EnsureWarehouseAsync(db, request, "RENT-YARD", "ساحة التأجير", "Showroom", ct);

        // The first customer party found is reused as the counterparty on every record below.
        // Without one, nothing but the warehouses is written.
        var customer = await db.Parties.FirstOrDefaultAsync(
            p => p.CompanyId == request.CompanyId && p.IsCustomer, ct);
        if (customer is null)
        {
            return new { Skipped = true, Reason = "missing_customer" };
        }

        // Index order is relied on below: 0 Corolla, 1 Elantra, 2 Sportage, 4 Optra, 5 Actros, 6
        // FH. Reordering these calls silently repoints the contracts, trips, reservation and
        // event.
        var vehicles = new List<AutomotiveVehicle>();
        vehicles.Add(await SeedVehicleAsync(db, request, now, showroom.Id, "AM-CAR-01", "Toyota", "Corolla", 2024,
            "ShowroomSale", 450_000m, 520_000m, "Available", ct));
        vehicles.Add(await SeedVehicleAsync(db, request, now, showroom.Id, "AM-CAR-02", "Hyundai", "Elantra", 2023,
            "ShowroomSale", 380_000m, 430_000m, "Available", ct));
        vehicles.Add(await SeedVehicleAsync(db, request, now, showroom.Id, "AM-CAR-03", "Kia", "Sportage", 2024,
            "ShowroomSale", 720_000m, 810_000m, "Reserved", ct));
        vehicles.Add(await SeedVehicleAsync(db, request, now, rentalYard.Id, "AM-RNT-01", "Nissan", "Sunny", 2022,
            "Rental", 220_000m, 0m, "Available", ct));
        vehicles.Add(await SeedVehicleAsync(db, request, now, rentalYard.Id, "AM-RNT-02", "Chevrolet", "Optra", 2021,
            "Rental", 180_000m, 0m, "OnRent", ct));
        // Trucks have no warehouse and a list price of 0, since they are fleet equipment rather
        // than stock for sale.
        vehicles.Add(await SeedVehicleAsync(db, request, now, warehouseId: null, "AM-TRK-01", "Mercedes", "Actros", 2020,
            "TruckFleet", 1_800_000m, 0m, "Available", ct));
        vehicles.Add(await SeedVehicleAsync(db, request, now, warehouseId: null, "AM-TRK-02", "Volvo", "FH", 2019,
            "TruckFleet", 2_100_000m, 0m, "InTransit", ct));

        // Both IDs are created up front because the lead and the opportunity reference each other,
        // and both rows go in the same final save.
        var leadId = Guid.NewGuid();
        var oppId = Guid.NewGuid();
        db.CrmLeads.Add(new CrmLead
        {
            Id = leadId,
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            BranchId = request.BranchId,
            Number = "AM-LEAD-001",
            Title = "استفسار Kia Sportage",
            PartyId = customer.Id,
            Phone = customer.Phone,
            State = "Converted",
            ConvertedOpportunityId = oppId,
            Notes = "تجربة قيادة ثم تقسيط",
            CreatedAt = now.AddDays(-12),
            UpdatedAt = now.AddDays(-11),
        });
        db.CrmOpportunities.Add(new CrmOpportunity
        {
            Id = oppId,
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            BranchId = request.BranchId,
            Number = "AM-OPP-001",
            Title = "شراء Kia Sportage بالتقسيط",
            LeadId = leadId,
            PartyId = customer.Id,
            ExpectedAmount = vehicles[2].ListPrice,
            Currency = "EGP",
            State = "Open",
            Notes = "مسار معرض",
            CreatedAt = now.AddDays(-11),
            UpdatedAt = now.AddDays(-11),
        });

        // The financed amount is list price minus down payment: 810,000 − 150,000 = 660,000 over
        // 36 months at 18% a year, first due 20 days from now. The literal 150_000m appears both
        // here and in the schedule call, so both must change together.
        var installment = new AutomotiveInstallmentContract
        {
            Id = Guid.NewGuid(),
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            BranchId = request.BranchId,
            Number = "AM-INS-001",
            PartyId = customer.Id,
            VehicleId = vehicles[2].Id,
            CrmLeadId = leadId,
            CrmOpportunityId = oppId,
            GuarantorName = "ضامن تجريبي",
            CollateralDescription = "شيكات بنكية + رهن",
            InsurancePolicyNumber = "INS-AM-001",
            VehiclePrice = vehicles[2].ListPrice,
            DownPayment = 150_000m,
            TermMonths = 36,
            AnnualInterestRate = 18m,
            ContractDate = now.AddDays(-10),
            FirstDueDate = now.AddDays(20),
            State = "Active",
            Memo = "عقد تقسيط تجريبي",
            CreatedAt = now.AddDays(-10),
            Lines = AutomotiveOps.BuildInstallmentSchedule(
                vehicles[2].ListPrice - 150_000m,
                36,
                18m,
                now.AddDays(20)),
        };
        db.AutomotiveInstallmentContracts.Add(installment);

        // The contract uses vehicles[4], which was seeded with status OnRent to match this active
        // rental.
        var rental = new AutomotiveRentalContract
        {
            Id = Guid.NewGuid(),
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            BranchId = request.BranchId,
            Number = "AM-RNT-001",
            PartyId = customer.Id,
            VehicleId = vehicles[4].Id,
            StartDate = now.AddDays(-3),
            ExpectedEndDate = now.AddDays(4),
            DailyRate = 850m,
            WeeklyRate = 5_000m,
            MileageLimitKm = 300,
            ExtraKmRate = 3m,
            DepositAmount = 5_000m,
            DepositHeld = 5_000m,
            StartOdometerKm = 48_000,
            State = "Active",
            CreatedAt = now.AddDays(-3),
        };
        db.AutomotiveRentalContracts.Add(rental);

        // The settled trip has an arrival five hours after departure. The in-transit trip has no
        // ArrivalAt and uses vehicles[6], which was seeded as InTransit.
        db.AutomotiveTruckTrips.AddRange(
            new AutomotiveTruckTrip
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Number = "AM-TRP-001",
                VehicleId = vehicles[5].Id,
                CustomerPartyId = customer.Id,
                RouteFrom = "القاهرة",
                RouteTo = "الإسكندرية",
                LoadDescription = "مواد بناء",
                LoadWeightTon = 18m,
                DepartureAt = now.AddDays(-2),
                ArrivalAt = now.AddDays(-2).AddHours(5),
                FreightRevenue = 25_000m,
                FuelCost = 4_500m,
                TollCost = 600m,
                DriverAllowance = 800m,
                State = "Settled",
                CreatedAt = now.AddDays(-2),
            },
            new AutomotiveTruckTrip
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Number = "AM-TRP-002",
                VehicleId = vehicles[6].Id,
                CustomerPartyId = customer.Id,
                RouteFrom = "العاشر",
                RouteTo = "بورسعيد",
                LoadDescription = "حاوية 40 قدم",
                LoadWeightTon = 22m,
                DepartureAt = now.AddHours(-6),
                FreightRevenue = 32_000m,
                FuelCost = 5_200m,
                TollCost = 900m,
                DriverAllowance = 1_000m,
                State = "InTransit",
                CreatedAt = now.AddHours(-8),
            });

        // Landed costs are set after creation because SeedVehicleAsync takes no such parameters.
        // The vehicle is still tracked, so the final save persists them.
        vehicles[0].LandedTransportCost = 8_000m;
        vehicles[0].LandedCustomsCost = 12_000m;
        vehicles[0].LandedReconCost = 5_000m;

        db.AutomotiveVehicleReservations.Add(new AutomotiveVehicleReservation
        {
            Id = Guid.NewGuid(),
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            BranchId = request.BranchId,
            Number = "AM-RSV-001",
            PartyId = customer.Id,
            VehicleId = vehicles[1].Id,
            AgreedPrice = vehicles[1].ListPrice,
            DepositAmount = 30_000m,
            ReservedUntil = now.AddDays(14),
            State = "Active",
            Memo = "حجز تجريبي — Elantra",
            CreatedAt = now.AddDays(-2),
            UpdatedAt = now.AddDays(-2),
        });
        // The Elantra was seeded as Available, and this line brings its status in line with the
        // active reservation.
        vehicles[1].Status = "Reserved";

        db.AutomotiveVehicleEvents.Add(new AutomotiveVehicleEvent
        {
            Id = Guid.NewGuid(),
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            BranchId = request.BranchId,
            VehicleId = vehicles[0].Id,
            EventType = "TestDrive",
            OccurredAt = now.AddDays(-1),
            PartyId = customer.Id,
            OdometerKm = 12_500,
            Notes = "تجربة قيادة للعميل",
        });

        // This pass runs after all vehicle fields are final because the predicate and the asset
        // builder read the vehicle. The AssetId null check keeps each vehicle to at most one
        // asset.
        foreach (var vehicle in vehicles.Where(
                     v => AutomotiveFleetOps.ShouldCapitalizeAsFleet(v) && v.AssetId is null))
        {
            var asset = AutomotiveFleetOps.BuildFleetAsset(
                vehicle,
                request.TenantId,
                request.CompanyId,
                request.BranchId);
            db.Assets.Add(asset);
            vehicle.AssetId = asset.Id;
        }

        // This one save writes every staged product, vehicle, CRM row, contract, trip,
        // reservation, event and asset together.
        await db.SaveChangesAsync(ct);
        // Trips and Reservation are literals rather than derived values, so they need updating if
        // the seeded trips or reservation change.
        return new
        {
            Vehicles = vehicles.Count,
            Installment = installment.Number,
            Rental = rental.Number,
            Trips = 2,
            Reservation = "AM-RSV-001",
        };
    }

    /// <summary>
    /// Stages a Stock product and a vehicle that share the code and saves neither. The method
    /// contains no await, so it completes synchronously. For example, AM-CAR-01 with year 2024
    /// gives VIN "VINAMCAR01X", plate "EG-01" from the last two characters, and odometer 10,000 +
    /// 2024 = 12,024. Usage "TruckFleet" selects the truck item group and the "Truck" class; any
    /// other usage is treated as a car.
    /// </summary>
    private static async Task<AutomotiveVehicle> SeedVehicleAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        DateTimeOffset now,
        Guid? warehouseId,
        string code,
        string make,
        string model,
        int year,
        string usage,
        decimal cost,
        decimal listPrice,
        string status,
        CancellationToken ct)
    {
        var product = new Product
        {
            Id = Guid.NewGuid(),
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            BranchId = request.BranchId,
            Code = code,
            Name = $"{make} {model} {year}",
            Type = "Stock",
            UnitOfMeasure = "EA",
            SalePrice = listPrice,
            StandardCost = cost,
            ItemGroup = usage == "TruckFleet" ? "شاحنات" : "سيارات",
            CreatedAt = now,
        };
        db.Products.Add(product);

        var vehicle = new AutomotiveVehicle
        {
            Id = Guid.NewGuid(),
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            BranchId = request.BranchId,
            Code = code,
            Vin = "VIN" + code.Replace("-", "") + "X",
            PlateNumber = "EG-" + code[^2..],
            Make = make,
            Model = model,
            ModelYear = year,
            VehicleClass = usage == "TruckFleet" ? "Truck" : "Car",
            UsageMode = usage,
            Status = status,
            ProductId = product.Id,
            WarehouseId = warehouseId,
            PurchaseCost = cost,
            ListPrice = listPrice,
            OdometerKm = 10_000 + year,
            CreatedAt = now,
        };
        db.AutomotiveVehicles.Add(vehicle);
        return vehicle;
    }

    /// <summary>
    /// Looks up a warehouse by company and code and returns it unchanged, ignoring the given name
    /// and kind. When none exists, it creates the warehouse and saves at once, so the ID is
    /// persisted before later records reference it.
    /// </summary>
    private static async Task<Warehouse> EnsureWarehouseAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        string code,
        string name,
        string kind,
        CancellationToken ct)
    {
        var existing = await db.Warehouses.FirstOrDefaultAsync(
            w => w.CompanyId == request.CompanyId && w.Code == code, ct);
        if (existing is not null)
        {
            return existing;
        }

        var row = new Warehouse
        {
            Id = Guid.NewGuid(),
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            BranchId = request.BranchId,
            Code = code,
            Name = name,
            WarehouseKind = kind,
        };
        db.Warehouses.Add(row);
        // This save also flushes anything else already pending on the context.
        await db.SaveChangesAsync(ct);
        return row;
    }
}
