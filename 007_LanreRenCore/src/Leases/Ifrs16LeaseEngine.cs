/*
 * Measures a leased asset's liability as the present value of equal periodic payments and expands
 * it into an amortization schedule. Measure validates the lease fields and writes the liability
 * and right-of-use cost back onto the asset, plus original cost when it is unset. BuildSchedule
 * calls Measure first and amortizes from that stored liability. Both rely on the same private
 * helpers, so period length, rate and rounding agree between them.
 */
using System;
using System.Collections.Generic;
using LanreRen.BuildingBlocks;
using LanreRen.Core.Assets;
using LanreRen.Core.Masters;

namespace LanreRen.Core.Leases;

public static class Ifrs16LeaseEngine
{
    public static Result Measure(Asset asset)
    {
        if (!asset.IsLeased) return Result.Fail("VALIDATION", "Asset is not marked as leased.");
        if (asset.LeaseTermMonths <= 0 || asset.LeasePaymentAmount <= 0)
            return Result.Fail("VALIDATION", "Lease term months and payment amount are required.");
        if (asset.LeaseDiscountRate < 0) return Result.Fail("VALIDATION", "Lease discount rate cannot be negative.");

        // Example: payment 1000 monthly for 12 months at 12% gives a rate of 0.01 per period and a
        // present value of 11255.08.
        var periods = PeriodCount(asset);
        var payment = RoundMoney(asset.LeasePaymentAmount);
        var periodicRate = PeriodicRate(asset);
        var pv = PresentValue(payment, periodicRate, periods);
        asset.LeaseLiability = pv;
        asset.RightOfUseCost = pv;
        if (asset.OriginalCost <= 0) asset.OriginalCost = pv;
        return Result.Ok();
    }

    public static Result<IReadOnlyList<AssetLeaseScheduleLine>> BuildSchedule(
        Asset asset,
        Guid tenantId,
        Guid companyId,
        Guid? branchId)
    {
        var measured = Measure(asset);
        if (!measured.IsSuccess) return Result.Fail<IReadOnlyList<AssetLeaseScheduleLine>>(measured.Error!.Value.Code, measured.Error!.Value.Message);

        var periods = PeriodCount(asset);
        var payment = RoundMoney(asset.LeasePaymentAmount);
        var periodicRate = PeriodicRate(asset);
        // Without a commencement date, dates start from the current UTC date. Each payment falls a
        // whole period later, so the first is one period after commencement.
        var commencement = asset.LeaseCommencement ?? DateTimeOffset.UtcNow.Date;
        var opening = asset.LeaseLiability;
        var lines = new List<AssetLeaseScheduleLine>(periods);

        for (var period = 1; period <= periods; period++)
        {
            var interest = RoundMoney(opening * periodicRate);
            var principal = RoundMoney(payment - interest);
            // The final period takes the whole remaining balance as principal and adjusts the
            // payment to match, absorbing rounding drift so the closing liability reaches zero.
            if (period == periods)
            {
                principal = opening;
                payment = RoundMoney(principal + interest);
            }

            var closing = RoundMoney(Math.Max(0, opening - principal));
            lines.Add(new AssetLeaseScheduleLine
            {
                Id = Guid.NewGuid(),
                TenantId = tenantId,
                CompanyId = companyId,
                BranchId = branchId,
                AssetId = asset.Id,
                Period = period,
                PaymentDate = commencement.AddMonths(MonthsPerPeriod(asset) * period),
                Payment = payment,
                Interest = interest,
                Principal = principal,
                ClosingLiability = closing,
                Status = "Scheduled"
            });

            opening = closing;
        }

        return Result.Ok<IReadOnlyList<AssetLeaseScheduleLine>>(lines);
    }

    static int PeriodCount(Asset asset)
    {
        var monthsPerPeriod = MonthsPerPeriod(asset);
        // Partial periods round up, so 10 months paid quarterly gives 4 periods. At least one
        // period is always returned.
        return Math.Max(1, (int)Math.Ceiling(asset.LeaseTermMonths / (double)monthsPerPeriod));
    }

    static int MonthsPerPeriod(Asset asset)
        => asset.LeasePaymentFrequency?.Trim().ToUpperInvariant() switch
        {
            "QUARTERLY" => 3,
            "ANNUAL" or "YEARLY" => 12,
            _ => 1
        };

    static decimal PeriodicRate(Asset asset)
    {
        // The rate is a percentage split pro rata and is not compounded. For example, 6 paid
        // quarterly gives 0.06 × 3 / 12 = 0.015 per period.
        var annual = asset.LeaseDiscountRate / 100m;
        var months = MonthsPerPeriod(asset);
        return annual * months / 12m;
    }

    static decimal PresentValue(decimal payment, decimal rate, int periods)
    {
        if (periods <= 0) return 0;
        if (rate == 0) return RoundMoney(payment * periods);
        // This is the annuity factor for payments at the end of each period. A zero rate is
        // handled above, because dividing by it would fail.
        var annuityFactor = (1 - (decimal)Math.Pow((double)(1 + rate), -periods)) / rate;
        return RoundMoney(payment * annuityFactor);
    }

    static decimal RoundMoney(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);
}
