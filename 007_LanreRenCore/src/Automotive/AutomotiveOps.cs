/*
 * Computes automotive finance schedules, rental charges and truck trip margins as static helpers
 * over contract and line entities. BuildInstallmentSchedule produces amortized lines.
 * RefreshInstallmentLineStates, the overdue checks and early settlement then read or change
 * PaidAmount, TotalDue, DueDate and State on those lines. Rental billing builds on
 * RentalAccruedAmount, and mileage charges chain RentalDays into AllowedRentalKm into
 * ComputeExtraKmCharge. Rescheduling is split so ValidateRescheduleActiveInstallment can run
 * without changing anything before ApplyRescheduleActiveInstallment replaces the contract's lines,
 * and RescheduleActiveInstallment runs both in that order.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Automotive;

public static class AutomotiveOps
{
    public static List<AutomotiveInstallmentLine> BuildInstallmentSchedule(
        decimal financedAmount,
        int termMonths,
        decimal annualInterestRate,
        DateTimeOffset firstDueDate)
    {
        if (termMonths <= 0 || financedAmount <= 0)
            return new List<AutomotiveInstallmentLine>();
        var monthlyRate = annualInterestRate / 100m / 12m;
        // At zero or negative rate the payment is a flat split: 1000 over 3 months gives 333.33
        // per line, and the last line absorbs the rounding as 333.34.
        decimal monthlyPayment = monthlyRate <= 0
            ? Math.Round(financedAmount / termMonths, 2, MidpointRounding.AwayFromZero)
            : Math.Round(
                financedAmount * monthlyRate * (decimal)Math.Pow((double)(1 + monthlyRate), termMonths)
                / ((decimal)Math.Pow((double)(1 + monthlyRate), termMonths) - 1),
                2,
                MidpointRounding.AwayFromZero);

        var balance = financedAmount;
        var lines = new List<AutomotiveInstallmentLine>();
        for (var i = 0; i < termMonths; i++)
        {
            var interest = monthlyRate <= 0 ? 0 : Math.Round(balance * monthlyRate, 2, MidpointRounding.AwayFromZero);
            // The final line takes whatever balance remains, so the principals sum exactly to the
            // financed amount despite per-line rounding; its total may therefore differ from the
            // level payment.
            var principal = i == termMonths - 1
                ? balance
                : Math.Round(monthlyPayment - interest, 2, MidpointRounding.AwayFromZero);
            // The clamp stops a line from overshooting the remaining balance; any lines after that
            // carry zero principal and zero interest.
            if (principal > balance)
                principal = balance;

            // Payment = principal + interest (= principal when rate is zero — flat installments).
            var total = principal + interest;
            // Math.Max keeps the running balance from going negative.
            balance = Math.Max(0, balance - principal);
            // Each line gets a fresh Guid, due dates step one calendar month from firstDueDate,
            // and every line starts unpaid and Pending.
            lines.Add(new AutomotiveInstallmentLine
            {
                Id = Guid.NewGuid(),
                LineNo = i + 1,
                DueDate = firstDueDate.AddMonths(i),
                Principal = principal,
                Interest = interest,
                TotalDue = total,
                PaidAmount = 0,
                State = "Pending",
            });
        }

        return lines;
    }

    public static decimal RentalAccruedAmount(AutomotiveRentalContract contract, DateTimeOffset asOn)
    {
        // Accrual stops at the actual end if set, otherwise at asOn capped by the expected end, so
        // an open contract never accrues past ExpectedEndDate.
        var end = contract.ActualEndDate ?? (asOn < contract.ExpectedEndDate ? asOn : contract.ExpectedEndDate);
        if (end <= contract.StartDate)
            return 0;

        // Partial days round up: 2.1 elapsed days bill as 3.
        var days = (int)Math.Ceiling((end - contract.StartDate).TotalDays);
        if (days <= 0)
            return 0;

        // Weekly rate applies to full 7-day periods (rent-a-car style).
        if (contract.WeeklyRate > 0 && days >= 7)
        {
            // Example: 10 days with WeeklyRate 300 and DailyRate 50 gives one week plus 3 days,
            // 300 + 150 = 450. Under 7 days, or with no weekly rate, every day bills at DailyRate.
            var weeks = days / 7;
            var remainder = days % 7;
            return weeks * contract.WeeklyRate + remainder * contract.DailyRate;
        }

        return days * contract.DailyRate;
    }

    public static decimal TruckTripMargin(AutomotiveTruckTrip trip)
    {
        // The result is negative when costs exceed revenue.
        return trip.FreightRevenue - trip.FuelCost - trip.TollCost - trip.DriverAllowance - trip.OtherCost;
    }

    public static void RefreshInstallmentLineStates(IEnumerable<AutomotiveInstallmentLine> lines, DateTimeOffset asOn)
    {
        foreach (var line in lines)
        {
            // Checks run in order, so a line within 0.01 of TotalDue is Paid, and a partly paid
            // line is PartiallyPaid rather than Overdue even when past due.
            if (line.PaidAmount >= line.TotalDue - 0.01m)
                line.State = "Paid";
            else if ((line.PaidAmount > 0) && line.PaidAmount < line.TotalDue)
                line.State = "PartiallyPaid";
            else if (line.DueDate < asOn)
                line.State = "Overdue";
            else
                line.State = "Pending";
        }
    }

    public static bool HasOverdueUnpaidLines(IEnumerable<AutomotiveInstallmentLine> lines, DateTimeOffset asOn, int graceDays = 0)
    {
        // A line counts only while it is short by more than 0.01 and after DueDate plus graceDays
        // is strictly before asOn.
        return lines.Any(l =>
            l.PaidAmount < l.TotalDue - 0.01m &&
            l.DueDate.AddDays(graceDays) < asOn);
    }

    public static int OverdueInstallmentCount(IEnumerable<AutomotiveInstallmentLine> lines, DateTimeOffset asOn)
    {
        // A stored Overdue state counts even if not refreshed, and unpaid past-due lines count
        // even when partly paid.
        return lines.Count(l =>
            l.State == "Overdue" ||
            (l.PaidAmount < l.TotalDue - 0.01m && l.DueDate < asOn));
    }

    public static int RentalDays(AutomotiveRentalContract contract, DateTimeOffset endDate)
    {
        // Unlike RentalAccruedAmount, the given endDate is not capped by ExpectedEndDate.
        var end = contract.ActualEndDate ?? endDate;
        if (end <= contract.StartDate)
            return 0;
        // Any positive span counts as at least one day, and partial days round up.
        return Math.Max(1, (int)Math.Ceiling((end - contract.StartDate).TotalDays));
    }

    /// <summary>Allowed total kilometres including mileage limit (0 = unlimited).</summary>
    public static int AllowedRentalKm(AutomotiveRentalContract contract, DateTimeOffset endDate)
    {
        // int.MaxValue marks unlimited mileage. Otherwise the limit is per day, so 3 days at 200
        // km allows 600 km.
        if (contract.MileageLimitKm <= 0)
            return int.MaxValue;
        return RentalDays(contract, endDate) * contract.MileageLimitKm;
    }

    public static decimal ComputeExtraKmCharge(AutomotiveRentalContract contract, int endOdometerKm, DateTimeOffset returnDate)
    {
        // No charge applies without both a positive rate and a mileage limit, or when the odometer
        // shows no forward distance.
        if (contract.ExtraKmRate <= 0 || contract.MileageLimitKm <= 0)
            return 0;

        var driven = endOdometerKm - contract.StartOdometerKm;
        if (driven <= 0)
            return 0;

        var allowed = AllowedRentalKm(contract, returnDate);
        if (allowed == int.MaxValue || driven <= allowed)
            return 0;

        // Example: 750 km driven against 600 allowed at 0.50 per km gives 75.00.
        return Math.Round((driven - allowed) * contract.ExtraKmRate, 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>Total renter charges — rental accrual plus all recorded extras.</summary>
    public static decimal RentalBillTotal(AutomotiveRentalContract contract, DateTimeOffset asOn)
    {
        var rental = RentalAccruedAmount(contract, asOn);
        // Negative charges are included here and reduce the total, unlike RentalInvoicableAmount.
        var charges = contract.Charges.Sum(c => c.Amount);
        return rental + charges;
    }

    /// <summary>Amount to invoice — accrual plus only positive charges.</summary>
    public static decimal RentalInvoicableAmount(AutomotiveRentalContract contract, DateTimeOffset asOn)
    {
        var rental = RentalAccruedAmount(contract, asOn);
        var debits = contract.Charges.Where(c => c.Amount > 0).Sum(c => c.Amount);
        return rental + debits;
    }

    public static decimal TruckBillTotal(AutomotiveTruckTrip trip)
    {
        return trip.FreightRevenue;
    }

    public static decimal EarlySettlementTotal(IEnumerable<AutomotiveInstallmentLine> lines)
    {
        // Overpaid lines add nothing, and no interest is rebated.
        return lines.Where(l => l.PaidAmount < l.TotalDue).Sum(l => l.TotalDue - l.PaidAmount);
    }

    public static void ApplyEarlySettlement(AutomotiveInstallmentContract contract, DateTimeOffset asOn)
    {
        // asOn is used only as the UpdatedAt stamp.
        foreach (var line in contract.Lines.Where(l => l.PaidAmount < l.TotalDue))
        {
            line.PaidAmount = line.TotalDue;
            line.State = "Paid";
        }

        contract.State = "Completed";
        contract.UpdatedAt = asOn;
    }

    /// <summary>Rebuild amortization for an active contract before any installment payments are posted.</summary>
    public static Result RescheduleActiveInstallment(
        AutomotiveInstallmentContract contract,
        int? termMonths,
        decimal? annualInterestRate,
        DateTimeOffset? firstDueDate)
    {
        // Validation runs first, so a failed check leaves the contract untouched.
        var validation = ValidateRescheduleActiveInstallment(contract, termMonths, annualInterestRate, firstDueDate);
        if (!validation.IsSuccess)
            return validation;

        ApplyRescheduleActiveInstallment(contract, termMonths, annualInterestRate, firstDueDate);
        return Result.Ok();
    }

    /// <summary>Validates reschedule without mutating the contract — safe before applying changes in a transaction.</summary>
    public static Result ValidateRescheduleActiveInstallment(
        AutomotiveInstallmentContract contract,
        int? termMonths,
        decimal? annualInterestRate,
        DateTimeOffset? firstDueDate)
    {
        // The state match ignores case, and any line with more than 0.01 paid blocks rescheduling.
        if (!string.Equals(contract.State, "Active", StringComparison.OrdinalIgnoreCase))
            return Result.Fail("VALIDATION", "إعادة الجدولة متاحة للعقود النشطة فقط.");

        if (contract.Lines.Any(l => l.PaidAmount > 0.01m))
            return Result.Fail("VALIDATION", "لا يمكن إعادة الجدولة بعد بدء السداد — استخدم التسوية أو السداد المبكر.");

        // Null arguments fall back to the contract's values; the first due date falls back further
        // to one month from now in UTC.
        var term = termMonths ?? contract.TermMonths;
        if (term <= 0)
            return Result.Fail("VALIDATION", "مدة التقسيط غير صالحة.");

        _ = annualInterestRate ?? contract.AnnualInterestRate;
        _ = firstDueDate ?? contract.FirstDueDate ?? DateTimeOffset.UtcNow.AddMonths(1);

        return Result.Ok();
    }

    /// <summary>Apply reschedule after validation and authorization — call within a transaction when persisting.</summary>
    public static void ApplyRescheduleActiveInstallment(
        AutomotiveInstallmentContract contract,
        int? termMonths,
        decimal? annualInterestRate,
        DateTimeOffset? firstDueDate)
    {
        // Runs no checks itself, so it relies on validation having passed first, and it uses the
        // same fallbacks.
        var term = termMonths ?? contract.TermMonths;
        var rate = annualInterestRate ?? contract.AnnualInterestRate;
        var firstDue = firstDueDate ?? contract.FirstDueDate ?? DateTimeOffset.UtcNow.AddMonths(1);

        contract.TermMonths = term;
        contract.AnnualInterestRate = rate;
        contract.FirstDueDate = firstDue;

        // The financed amount is kept. The old lines are replaced by a new list with new Ids
        // linked to the contract, and UpdatedAt takes the current UTC time.
        var lines = BuildInstallmentSchedule(contract.FinancedAmount, term, rate, firstDue);
        foreach (var ln in lines)
            ln.ContractId = contract.Id;
        contract.Lines = lines;
        contract.UpdatedAt = DateTimeOffset.UtcNow;
    }
}
