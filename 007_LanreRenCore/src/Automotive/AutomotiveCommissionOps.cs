/*
 * Computes sales commissions as a rounded percentage of a price and builds accrued commission
 * records for installment contracts and for cash sales. Both builders go through ComputeAmount and
 * return null instead of a record when the amount is zero, so callers must handle a missing
 * accrual.
 */
namespace LanreRen.Core.Automotive;

public static class AutomotiveCommissionOps
{
    /// <summary>
    /// A basis or rate that is zero or negative gives 0. Otherwise the result is rounded to cents
    /// with halves going away from zero: 1.00 at 0.5% is 0.005 and becomes 0.01, and 12,345.67 at
    /// 2.5% is 308.64175 and becomes 308.64.
    /// </summary>
    public static decimal ComputeAmount(decimal basisAmount, decimal ratePercent) =>
        basisAmount <= 0m || ratePercent <= 0m
            ? 0m
            : decimal.Round(basisAmount * ratePercent / 100m, 2, MidpointRounding.AwayFromZero);

    public static AutomotiveCommission? BuildAccrual(
        AutomotiveInstallmentContract contract,
        Guid invoiceId,
        DateTimeOffset asOn)
    {
        if (contract.SalesEmployeeId is not { } employeeId || contract.CommissionRatePercent <= 0m)
            return null;

        // The basis is the vehicle price. A small price can still round to zero, so 0.40 at 1%
        // gives 0.00 and the method returns null.
        var basis = contract.VehiclePrice;
        var amount = ComputeAmount(basis, contract.CommissionRatePercent);
        if (amount <= 0m)
            return null;

        return new AutomotiveCommission
        {
            Id = Guid.NewGuid(),
            TenantId = contract.TenantId,
            CompanyId = contract.CompanyId,
            BranchId = contract.BranchId,
            InstallmentContractId = contract.Id,
            InvoiceId = invoiceId,
            EmployeeId = employeeId,
            BasisAmount = basis,
            RatePercent = contract.CommissionRatePercent,
            Amount = amount,
            State = "Accrued",
            Memo = "Commission — " + contract.Number,
            CreatedAt = asOn
        };
    }

    public static AutomotiveCommission? BuildCashSaleAccrual(
        Guid tenantId,
        Guid companyId,
        Guid? branchId,
        Guid invoiceId,
        Guid employeeId,
        decimal ratePercent,
        decimal salePrice,
        string reference,
        DateTimeOffset asOn)
    {
        // This builder has no separate rate check and sets no contract link; a rate or price that
        // is not positive makes ComputeAmount return zero, which gives null.
        var amount = ComputeAmount(salePrice, ratePercent);
        if (amount <= 0m)
            return null;

        return new AutomotiveCommission
        {
            Id = Guid.NewGuid(),
            TenantId = tenantId,
            CompanyId = companyId,
            BranchId = branchId,
            InvoiceId = invoiceId,
            EmployeeId = employeeId,
            BasisAmount = salePrice,
            RatePercent = ratePercent,
            Amount = amount,
            State = "Accrued",
            Memo = "Cash sale — " + reference,
            CreatedAt = asOn
        };
    }
}
