/*
 * Holds two behaviour-free records: a customer's reservation of a vehicle with an agreed price and
 * deposit, and a salesperson's commission accrual. Links to vehicle, party, installment contract,
 * invoice and deposit payment are plain Guid references that callers keep in step.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Automotive;

/// <summary>حجز مركبة + دفعة مقدمة.</summary>
public sealed class AutomotiveVehicleReservation
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Number { get; set; } = string.Empty;
    public Guid PartyId { get; set; }
    public Guid VehicleId { get; set; }
    public string State { get; set; } = "Draft";
    public decimal AgreedPrice { get; set; }
    public decimal DepositAmount { get; set; }
    /// <summary>
    /// ReservedUntil is non-nullable, so an unset reservation holds default(DateTimeOffset) rather
    /// than null.
    /// </summary>
    public DateTimeOffset ReservedUntil { get; set; }
    public Guid? InstallmentContractId { get; set; }
    public Guid? DepositPaymentId { get; set; }
    public string? Memo { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }
}

/// <summary>عمولة مندوب مبيعات.</summary>
public sealed class AutomotiveCommission
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid? InstallmentContractId { get; set; }
    public Guid? InvoiceId { get; set; }
    public Guid EmployeeId { get; set; }
    public decimal BasisAmount { get; set; }
    public decimal RatePercent { get; set; }
    /// <summary>
    /// Amount is not derived here from BasisAmount and RatePercent; the record stores whatever
    /// figure the caller computed.
    /// </summary>
    public decimal Amount { get; set; }
    /// <summary>
    /// New commissions start in "Accrued"; nothing here moves them to another state or sets PaidAt.
    /// </summary>
    public string State { get; set; } = "Accrued";
    public string? Memo { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? PaidAt { get; set; }
}
