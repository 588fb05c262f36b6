/*
 * Builds three reports: a truck profit-and-loss for the current month, showroom profitability for
 * each sold or reserved vehicle, and stock grouped by vehicle class. The truck report uses the
 * same month window and margin helper as the trucking dashboard. Profitability prefers a posted
 * invoice total as revenue. It reaches that total through the newest installment contract per
 * vehicle and falls back to list price when there is none. Each result is an anonymous object.
 */
using LanreRen.Core.Commercial;
using LanreRen.Core.Crm;

namespace LanreRen.Core.Automotive;

public static partial class AutomotiveDashboardEngine
{
    public static object BuildTruckPnlReport(IReadOnlyList<AutomotiveTruckTrip> trips, DateTimeOffset asOn)
    {
        // Only settled trips that departed since midnight on the first of `asOn`'s month, in
        // `asOn`'s offset, are included. Their rows are listed newest departure first.
        var monthStart = new DateTimeOffset(asOn.Year, asOn.Month, 1, 0, 0, 0, asOn.Offset);
        var monthTrips = trips.Where(t => t.State == "Settled" && t.DepartureAt >= monthStart).ToList();

        return new
        {
            asOn,
            tripCount = monthTrips.Count,
            freightRevenue = monthTrips.Sum(t => t.FreightRevenue),
            fuelCost = monthTrips.Sum(t => t.FuelCost),
            tollCost = monthTrips.Sum(t => t.TollCost),
            driverAllowance = monthTrips.Sum(t => t.DriverAllowance),
            otherCost = monthTrips.Sum(t => t.OtherCost),
            estimatedMargin = monthTrips.Sum(AutomotiveOps.TruckTripMargin),
            rows = monthTrips
                .Select(t => new
                {
                    t.Id,
                    t.Number,
                    t.RouteFrom,
                    t.RouteTo,
                    t.FreightRevenue,
                    margin = AutomotiveOps.TruckTripMargin(t),
                    t.DepartureAt
                })
                .OrderByDescending(r => r.DepartureAt)
                .ToList()
        };
    }

    public static object BuildShowroomProfitabilityReport(
        IReadOnlyList<AutomotiveVehicle> vehicles,
        IReadOnlyList<AutomotiveInstallmentContract>? installments = null,
        IReadOnlyList<CommercialInvoice>? postedSalesInvoices = null)
    {
        // The optional lists are replaced by empty arrays, so every vehicle then falls back to its
        // list price.
        installments ??= Array.Empty<AutomotiveInstallmentContract>();
        postedSalesInvoices ??= Array.Empty<CommercialInvoice>();
        // Invoices are looked up by `Id`. `ToDictionary` throws if two invoices share an `Id`.
        var invoiceById = postedSalesInvoices.ToDictionary(i => i.Id);
        // Contracts without a vehicle are skipped. For each vehicle, only the contract with the
        // latest `CreatedAt` is kept, so older contracts on it never supply revenue.
        var contractByVehicle = installments
            .Where(c => c.VehicleId != Guid.Empty)
            .GroupBy(c => c.VehicleId)
            .ToDictionary(g => g.Key, g => g.OrderByDescending(c => c.CreatedAt).First());

        var rows = vehicles
            .Where(v => string.Equals(v.Status, "Sold", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(v.Status, "Reserved", StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(v => v.UpdatedAt ?? v.CreatedAt)
            .Select(v =>
            {
                // Sold and reserved statuses are matched ignoring case. Rows are ordered by the
                // last update, or by creation when there is no update.
                var cost = AutomotiveCostOps.EffectiveLandedCost(v);
                var revenue = v.ListPrice;
                Guid? invoiceId = null;
                // The invoice total replaces list price only when all three links hold: a contract
                // exists, it has an `InvoiceId`, and that invoice is in the posted list. Otherwise
                // `revenueSource` stays `listPrice`.
                if (contractByVehicle.TryGetValue(v.Id, out var contract) &&
                    contract.InvoiceId is { } invId &&
                    invoiceById.TryGetValue(invId, out var inv))
                {
                    revenue = inv.Total;
                    invoiceId = invId;
                }

                var profit = revenue - cost;
                // For example, revenue 20000 and cost 17000 give a profit of 3000 and a margin of
                // 15.0. Zero or negative revenue gives a margin of 0 instead of dividing.
                var marginPercent = revenue > 0
                    ? Math.Round(profit / revenue * 100m, 1)
                    : 0m;
                return new
                {
                    vehicleId = v.Id,
                    code = v.Code,
                    make = v.Make,
                    model = v.Model,
                    modelYear = v.ModelYear,
                    vin = v.Vin,
                    plateNumber = v.PlateNumber,
                    revenue,
                    revenueSource = invoiceId is null ? "listPrice" : "postedInvoice",
                    invoiceId,
                    cost,
                    profit,
                    marginPercent
                };
            })
            .ToList();

        return new
        {
            vehicleCount = rows.Count,
            totalRevenue = rows.Sum(r => r.revenue),
            totalCost = rows.Sum(r => r.cost),
            totalProfit = rows.Sum(r => r.profit),
            rows
        };
    }

    public static object BuildStockReport(IReadOnlyList<AutomotiveVehicle> vehicles)
    {
        // Vehicles are grouped by class. Each group's stock value, like the total, counts every
        // vehicle not marked `Sold` at list price.
        var byClass = vehicles
            .GroupBy(v => v.VehicleClass)
            .Select(g => new
            {
                vehicleClass = g.Key,
                count = g.Count(),
                available = g.Count(v => v.Status == "Available"),
                stockValue = g.Where(v => v.Status != "Sold").Sum(v => v.ListPrice)
            })
            .ToList();

        return new
        {
            totalVehicles = vehicles.Count,
            availableCount = vehicles.Count(v => v.Status == "Available"),
            totalStockValue = vehicles.Where(v => v.Status != "Sold").Sum(v => v.ListPrice),
            byClass
        };
    }
}
