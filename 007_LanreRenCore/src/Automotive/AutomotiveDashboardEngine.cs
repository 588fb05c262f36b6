/*
 * Produces the summary figures for three dashboards: showroom sales with installments, the rental
 * fleet, and trucking, each from the lists and the `asOn` time it is given. Every method filters
 * vehicles by usage mode or class, then counts by status and sums prices or amounts. The showroom
 * view refreshes installment line states before it counts overdue lines. The results are anonymous
 * objects.
 */
using LanreRen.Core.Commercial;
using LanreRen.Core.Crm;

namespace LanreRen.Core.Automotive;

public static partial class AutomotiveDashboardEngine
{
    public static object BuildShowroom(IReadOnlyList<AutomotiveVehicle> vehicles, IReadOnlyList<AutomotiveInstallmentContract> installments, IReadOnlyList<Party> parties, DateTimeOffset asOn)
    {
        var showroom = vehicles.Where(v => v.UsageMode is "ShowroomSale" or "Mixed").ToList();
        // States are refreshed on every contract, including inactive ones, before the overdue
        // count reads `State`.
        foreach (var c in installments)
            AutomotiveOps.RefreshInstallmentLineStates(c.Lines, asOn);
        // Only `Active` contracts count toward the overdue and outstanding figures, so unpaid
        // lines on contracts in other states are left out.
        var activeInst = installments.Where(c => c.State == "Active").ToList();
        var overdueInst = activeInst.SelectMany(c => c.Lines).Count(l => l.State == "Overdue");
        var outstanding = activeInst.SelectMany(c => c.Lines).Sum(l => l.TotalDue - l.PaidAmount);

        // The stock value leaves out sold vehicles, so reserved ones still count at list price.
        // The recent sales are the five most recently updated sold vehicles, with `CreatedAt` used
        // when `UpdatedAt` is missing.
        return new
        {
            totalInventory = showroom.Count,
            availableStock = showroom.Count(v => v.Status == "Available"),
            reservedStock = showroom.Count(v => v.Status == "Reserved"),
            soldVehicles = showroom.Count(v => v.Status == "Sold"),
            stockValue = showroom.Where(v => v.Status != "Sold").Sum(v => v.ListPrice),
            activeContracts = activeInst.Count,
            overdueInstallments = overdueInst,
            installmentOutstanding = outstanding,
            recentSales = showroom
                .Where(v => v.Status == "Sold")
                .OrderByDescending(v => v.UpdatedAt ?? v.CreatedAt)
                .Take(5)
                .Select(v => new { v.Id, v.Code, v.Make, v.Model, v.ListPrice })
        };
    }

    public static object BuildRental(IReadOnlyList<AutomotiveVehicle> vehicles, IReadOnlyList<AutomotiveRentalContract> rentals, IReadOnlyList<Party> parties, DateTimeOffset asOn)
    {
        var fleet = vehicles.Where(v => v.UsageMode is "Rental" or "Mixed").ToList();
        var active = rentals.Where(r => r.State == "Active").ToList();
        // Any active rental whose expected end falls on or before `asOn` plus three days counts,
        // including those already past their end date.
        var endingSoon = active.Count(r => r.ExpectedEndDate <= asOn.AddDays(3));
        // The percentage is active rentals over fleet size, rounded to one decimal: 3 active over
        // 8 vehicles gives 37.5. An empty fleet gives 0 instead of dividing by zero.
        var util = fleet.Count == 0
            ? 0m
            : Math.Round((decimal)active.Count * 100m / fleet.Count, 1);

        return new
        {
            fleetSize = fleet.Count,
            onRentVehicles = fleet.Count(v => v.Status == "OnRent"),
            availableFleet = fleet.Count(v => v.Status == "Available"),
            activeRentals = active.Count,
            contractsEndingSoon = endingSoon,
            utilizationPercent = util,
            depositHeld = active.Sum(r => r.DepositHeld),
            estimatedAccruedRevenue = active.Sum(r => AutomotiveOps.RentalAccruedAmount(r, asOn))
        };
    }

    public static object BuildTrucking(IReadOnlyList<AutomotiveVehicle> vehicles, IReadOnlyList<AutomotiveTruckTrip> trips, DateTimeOffset asOn)
    {
        var trucks = vehicles.Where(v => v.VehicleClass == "Truck").ToList();
        // Open trips are those neither `Settled` nor `Cancelled`, so `scheduledTrips` also
        // includes the `InTransit` ones counted as active.
        var openTrips = trips.Where(t => t.State is not "Settled" and not "Cancelled").ToList();
        // The month start is midnight on day 1, in the same offset as `asOn`. Settled trips that
        // departed on or after it count as this month's trips.
        var monthStart = new DateTimeOffset(asOn.Year, asOn.Month, 1, 0, 0, 0, asOn.Offset);
        var monthTrips = trips.Where(t => t.DepartureAt >= monthStart && t.State == "Settled").ToList();

        return new
        {
            fleetSize = trucks.Count,
            activeTrips = openTrips.Count(t => t.State == "InTransit"),
            scheduledTrips = openTrips.Count,
            monthFreightRevenue = monthTrips.Sum(t => t.FreightRevenue),
            monthEstimatedMargin = monthTrips.Sum(AutomotiveOps.TruckTripMargin),
            completedTripsThisMonth = monthTrips.Count
        };
    }
}
