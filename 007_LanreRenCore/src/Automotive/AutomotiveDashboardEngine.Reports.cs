/*
 * Builds two report objects from lists of contracts and vehicles that are passed in, with a point
 * in time `asOn`. The installment report refreshes each contract's line states, then sums what is
 * still unpaid per contract and over all contracts. The rental utilization report pairs each
 * rental-capable vehicle with an active rental and the amount accrued on it. Both return anonymous
 * objects, so callers only see the property names.
 */
using LanreRen.Core.Crm;

namespace LanreRen.Core.Automotive;

public static partial class AutomotiveDashboardEngine
{
    public static object BuildInstallmentReport(
        IReadOnlyList<AutomotiveInstallmentContract> contracts,
        IReadOnlyList<AutomotiveVehicle> vehicles,
        IReadOnlyList<Party> parties,
        DateTimeOffset asOn)
    {
        // Line states are refreshed against `asOn` before anything below reads `State`, so the
        // overdue totals depend on this loop running first.
        foreach (var c in contracts)
            AutomotiveOps.RefreshInstallmentLineStates(c.Lines, asOn);

        var rows = contracts.Select(c =>
        {
            // `FirstOrDefault` gives null when no vehicle or party matches, and the row then
            // carries null names instead of failing.
            var veh = vehicles.FirstOrDefault(v => v.Id == c.VehicleId);
            var party = parties.FirstOrDefault(p => p.Id == c.PartyId);
            // Every line adds its unpaid part `TotalDue - PaidAmount`, so a contract with due 1000
            // and paid 400 on one line contributes 600.
            var outstanding = c.Lines.Sum(l => l.TotalDue - l.PaidAmount);
            var overdue = c.Lines.Where(l => l.State == "Overdue").Sum(l => l.TotalDue - l.PaidAmount);
            // The earliest line that is not fully paid gives the next due date; when every line is
            // paid, `nextDue` is null.
            var nextDue = c.Lines.Where(l => l.PaidAmount < l.TotalDue)
                .OrderBy(l => l.DueDate).FirstOrDefault();
            // Rows are sorted by the nullable `nextDue`, and the default comparer puts null first,
            // so contracts with nothing left to pay lead the list.
            return new
            {
                contractId = c.Id,
                number = c.Number,
                state = c.State,
                customerName = party?.Name,
                vehicleName = veh is null ? null : $"{veh.Make} {veh.Model}",
                vehiclePrice = c.VehiclePrice,
                downPayment = c.DownPayment,
                financedAmount = c.FinancedAmount,
                outstanding,
                overdue,
                nextDue = nextDue?.DueDate
            };
        }).OrderBy(r => r.nextDue).ToList();

        return new
        {
            asOn,
            contractCount = rows.Count,
            totalOutstanding = rows.Sum(r => r.outstanding),
            totalOverdue = rows.Sum(r => r.overdue),
            rows
        };
    }

    public static object BuildRentalUtilizationReport(
        IReadOnlyList<AutomotiveRentalContract> rentals,
        IReadOnlyList<AutomotiveVehicle> vehicles,
        DateTimeOffset asOn)
    {
        var rows = vehicles
            .Where(v => v.UsageMode is "Rental" or "Mixed")
            .Select(v =>
            {
                // If several rentals on the vehicle are `Active`, only the first one in `rentals`
                // is shown; with none, the rental fields are null and the accrued amount is 0.
                var active = rentals.FirstOrDefault(r => r.VehicleId == v.Id && r.State == "Active");
                return new
                {
                    vehicleId = v.Id,
                    code = v.Code,
                    vehicle = $"{v.Make} {v.Model}",
                    vehicleStatus = v.Status,
                    rentalNumber = active?.Number,
                    startDate = active?.StartDate,
                    endDate = active?.ExpectedEndDate,
                    accruedAmount = active is null
                        ? 0m
                        : AutomotiveOps.RentalAccruedAmount(active, asOn)
                };
            })
            .ToList();

        return new { asOn, rows };
    }
}
