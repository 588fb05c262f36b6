/*
 * Data records for rental, fleet maintenance and truck haulage. A rental contract holds its extra
 * charges in a list, while checklists and violations point back to it only through ContractId. A
 * maintenance order is tied to a vehicle, and a truck trip carries freight revenue and running
 * costs. None of these types computes totals, durations, mileage or margins; rates, odometer
 * readings and cost parts are stored side by side for callers to combine.
 */
using LanreRen.Core.Activity;
using LanreRen.Core.Masters;

namespace LanreRen.Core.Automotive;

/// <summary>عقد إيجار سيارات — أسعار يومية/أسبوعية + بنود إضافية.</summary>
public sealed class AutomotiveRentalContract
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Number { get; set; } = string.Empty;
    public Guid PartyId { get; set; }
    public Guid VehicleId { get; set; }
    public string State { get; set; } = "Draft";
    public DateTimeOffset StartDate { get; set; }
    public DateTimeOffset ExpectedEndDate { get; set; }
    public DateTimeOffset? ActualEndDate { get; set; }
    /// <summary>
    /// Both a daily and a weekly rate are stored; no code here chooses between them or prices a
    /// rental period.
    /// </summary>
    public decimal DailyRate { get; set; }
    public decimal WeeklyRate { get; set; }
    /// <summary>
    /// The mileage allowance and per-km excess rate are only stored; any excess charge must be
    /// computed and added by a caller.
    /// </summary>
    public int MileageLimitKm { get; set; }
    public decimal ExtraKmRate { get; set; }
    /// <summary>
    /// DepositAmount and DepositHeld are independent fields, so what was agreed and what is
    /// currently held can differ.
    /// </summary>
    public decimal DepositAmount { get; set; }
    public decimal DepositHeld { get; set; }
    public int StartOdometerKm { get; set; }
    /// <summary>
    /// EndOdometerKm is nullable, so a contract can exist before a return reading is taken.
    /// Distance driven (for example, 12850 − 12000 = 850 km) is left to callers.
    /// </summary>
    public int? EndOdometerKm { get; set; }
    public Guid? InvoiceId { get; set; }
    public Guid? InsuranceInsurerPartyId { get; set; }
    public string? InsurancePolicyNumber { get; set; }
    public DateTimeOffset? InsuranceExpiryDate { get; set; }
    public string? Memo { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }
    /// <summary>
    /// Charges starts as an empty list; the ContractId on each charge is not filled in
    /// automatically when one is added.
    /// </summary>
    public List<AutomotiveRentalCharge> Charges { get; set; } = new();
}

/// <summary>بند إضافي بالعقد — غرامة/تأخير/نظافة.</summary>
public sealed class AutomotiveRentalCharge
{
    public Guid Id { get; set; }
    public Guid ContractId { get; set; }
    /// <summary>
    /// New charges default to the "Extra" type.
    /// </summary>
    public string ChargeType { get; set; } = "Extra";
    public string Description { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public DateTimeOffset ChargedAt { get; set; }
}

/// <summary>قائمة تسليم/استلام إيجار تشغيلية.</summary>
public sealed class AutomotiveRentalChecklist
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid ContractId { get; set; }
    /// <summary>
    /// New checklists default to the "Handover" phase.
    /// </summary>
    public string Phase { get; set; } = "Handover";
    public int OdometerKm { get; set; }
    /// <summary>
    /// Fuel level is an int with no range check here, so values outside 0 to 100 are not rejected.
    /// </summary>
    public int FuelLevelPercent { get; set; }
    public string? PhotoRefs { get; set; }
    public string? SignatureName { get; set; }
    public string? Notes { get; set; }
    public DateTimeOffset CompletedAt { get; set; }
}

/// <summary>مخالفة أو ضرر مرتبط بعقد إيجار.</summary>
public sealed class AutomotiveRentalViolation
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid ContractId { get; set; }
    public string ViolationType { get; set; } = "Damage";
    public string Description { get; set; } = string.Empty;
    /// <summary>
    /// A violation's ChargeAmount is not copied into the contract's Charges by anything in this
    /// file.
    /// </summary>
    public decimal ChargeAmount { get; set; }
    public DateTimeOffset OccurredAt { get; set; }
    public string? ReferenceNumber { get; set; }
}

/// <summary>صيانة أسطول/شاحنات — تكلفة لصرف مخزني.</summary>
public sealed class AutomotiveMaintenanceOrder
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Number { get; set; } = string.Empty;
    public Guid VehicleId { get; set; }
    public string State { get; set; } = "Open";
    public string Description { get; set; } = string.Empty;
    /// <summary>
    /// EstimatedCost is stored apart from PartsCost and LaborCost, and no total is computed from
    /// them.
    /// </summary>
    public decimal EstimatedCost { get; set; }
    public decimal PartsCost { get; set; }
    public decimal LaborCost { get; set; }
    public Guid? StockEntryId { get; set; }
    public DateTimeOffset OpenedAt { get; set; }
    public DateTimeOffset? ClosedAt { get; set; }
}

/// <summary>رحلة شاحنة — نولون وتكاليف تشغيل.</summary>
public sealed class AutomotiveTruckTrip
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Number { get; set; } = string.Empty;
    public Guid VehicleId { get; set; }
    public Guid? DriverEmployeeId { get; set; }
    /// <summary>
    /// The customer party is required (Guid.Empty until set), while the driver is optional.
    /// </summary>
    public Guid CustomerPartyId { get; set; }
    public string RouteFrom { get; set; } = string.Empty;
    public string RouteTo { get; set; } = string.Empty;
    public string? LoadDescription { get; set; }
    public decimal LoadWeightTon { get; set; }
    public string State { get; set; } = "Planned";
    public DateTimeOffset? DepartureAt { get; set; }
    public DateTimeOffset? ArrivalAt { get; set; }
    /// <summary>
    /// Trip margin is not computed here; for example, revenue 5000 with costs 1200 + 150 + 300 + 50
    /// would leave 3300 for a caller that subtracts them.
    /// </summary>
    public decimal FreightRevenue { get; set; }
    public decimal FuelCost { get; set; }
    public decimal TollCost { get; set; }
    public decimal DriverAllowance { get; set; }
    public decimal OtherCost { get; set; }
    public Guid? InvoiceId { get; set; }
    public string? Memo { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }
}
