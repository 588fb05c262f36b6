/*
 * Defines the vehicle record and the installment contract with its schedule lines as plain mutable
 * data keyed by tenant and company, plus two static helpers. AutomotiveDomainGate returns one of
 * two fixed notes, and which one depends only on AutomotiveIsolationCapability.IsDedicated.
 * AutomotiveFleetOps decides whether a vehicle counts as fleet and builds a new Asset from the
 * vehicle's cost, identity and class. Nothing here saves that asset or writes an AssetId back to
 * the vehicle. A contract reaches its lines through the Lines list, and each line points back
 * through ContractId; callers must keep the two in step.
 */
using LanreRen.Core.Activity;
using LanreRen.Core.Masters;

namespace LanreRen.Core.Automotive;

/// <summary>
/// The string defaults "Car", "ShowroomSale" and "Available" are what a new vehicle carries until
/// they are set. BuildFleetAsset and ShouldCapitalizeAsFleet read VehicleClass and UsageMode, so
/// these values steer the fleet decisions.
/// </summary>
public sealed class AutomotiveVehicle
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string? Vin { get; set; }
    public string? PlateNumber { get; set; }
    public string? ChassisNumber { get; set; }
    public string? EngineNumber { get; set; }
    public int? ModelYear { get; set; }
    public string Make { get; set; } = string.Empty;
    public string Model { get; set; } = string.Empty;
    public string? Color { get; set; }
    public string? FuelType { get; set; }
    public string? Transmission { get; set; }
    public string VehicleClass { get; set; } = "Car";
    public string UsageMode { get; set; } = "ShowroomSale";
    public string Status { get; set; } = "Available";
    public Guid? ProductId { get; set; }
    public Guid? AssetId { get; set; }
    public Guid? WarehouseId { get; set; }
    /// <summary>
    /// BuildFleetAsset uses PurchaseCost as the asset cost only when it is above zero and otherwise
    /// falls back to ListPrice. The three Landed* amounts below are never added in by that method.
    /// </summary>
    public decimal PurchaseCost { get; set; }
    public decimal LandedTransportCost { get; set; }
    public decimal LandedCustomsCost { get; set; }
    public decimal LandedReconCost { get; set; }
    public decimal ListPrice { get; set; }
    /// <summary>
    /// This is a non-nullable int, so a vehicle with no reading holds 0, not null.
    /// </summary>
    public int OdometerKm { get; set; }
    public Guid? SupplierPartyId { get; set; }
    public string? PurchaseReference { get; set; }
    /// <summary>تاريخ الاستلام الميداني للمركبة ضمن دورة الشراء.</summary>
    public DateTimeOffset? PurchaseReceivedAt { get; set; }
    public Guid? PurchaseOrderId { get; set; }
    public Guid? PurchaseDeliveryId { get; set; }
    public Guid? PurchaseInvoiceId { get; set; }
    public Guid? InsuranceInsurerPartyId { get; set; }
    public string? InsurancePolicyNumber { get; set; }
    public DateTimeOffset? InsuranceEffectiveDate { get; set; }
    public DateTimeOffset? InsuranceExpiryDate { get; set; }
    public string? InsuranceCoverageType { get; set; }
    public string? Notes { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }
}

/// <summary>عقد تقسيط سيارات.</summary>
public sealed class AutomotiveInstallmentContract
{
    /// <summary>
    /// PartyId and VehicleId are required Guids (Guid.Empty until set), while the quote, order,
    /// invoice and CRM links are optional.
    /// </summary>
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Number { get; set; } = string.Empty;
    public Guid PartyId { get; set; }
    public Guid VehicleId { get; set; }
    public Guid? QuoteId { get; set; }
    public Guid? OrderId { get; set; }
    public Guid? InvoiceId { get; set; }
    public Guid? CrmLeadId { get; set; }
    public Guid? CrmOpportunityId { get; set; }
    public Guid? FinanceCompanyPartyId { get; set; }
    public string? FinanceReferenceNumber { get; set; }
    public Guid? GuarantorPartyId { get; set; }
    public string? GuarantorName { get; set; }
    public string? CollateralDescription { get; set; }
    public string? InsurancePolicyNumber { get; set; }
    public Guid? TradeInVehicleId { get; set; }
    public string? TradeInDescription { get; set; }
    public decimal TradeInAppraisedValue { get; set; }
    public Guid? SalesEmployeeId { get; set; }
    public decimal CommissionRatePercent { get; set; }
    public string FinancingMode { get; set; } = "Internal";
    public string State { get; set; } = "Draft";
    /// <summary>
    /// VehiclePrice, DownPayment and FinancedAmount are separate stored values; no code here
    /// derives one from the others, so whoever fills them must keep them consistent.
    /// </summary>
    public decimal VehiclePrice { get; set; }
    public decimal DownPayment { get; set; }
    public decimal FinancedAmount { get; set; }
    public int TermMonths { get; set; }
    public decimal AnnualInterestRate { get; set; }
    public DateTimeOffset ContractDate { get; set; }
    public DateTimeOffset? FirstDueDate { get; set; }
    public string? Memo { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }
    /// <summary>
    /// The list starts empty, so callers can add schedule lines without a null check.
    /// </summary>
    public List<AutomotiveInstallmentLine> Lines { get; set; } = new();
}

/// <summary>قسط في جدول عقد التقسيط.</summary>
public sealed class AutomotiveInstallmentLine
{
    public Guid Id { get; set; }
    public Guid ContractId { get; set; }
    public int LineNo { get; set; }
    public DateTimeOffset DueDate { get; set; }
    public decimal Principal { get; set; }
    public decimal Interest { get; set; }
    /// <summary>
    /// TotalDue is stored on its own and is not computed here from Principal and Interest.
    /// </summary>
    public decimal TotalDue { get; set; }
    /// <summary>
    /// PaidAmount and State are separate fields, and the line's State stays "Pending" until some
    /// caller changes it.
    /// </summary>
    public decimal PaidAmount { get; set; }
    public Guid? PaymentId { get; set; }
    public string State { get; set; } = "Pending";
}

public static class AutomotiveDomainGate
{
    /// <summary>
    /// A blank activity code makes IsDedicated return false, so it gets the non-dedicated note.
    /// </summary>
    public static string IsolationNote(string activityCode)
    {
        if (!AutomotiveIsolationCapability.IsDedicated(activityCode))
        {
            return "Non-dedicated activity — automotive pack not active.";
        }

        return "Vehicles, installment, rental, trips live in automotive_*; customers via Core parties.";
    }
}

/// <summary>رسملة المركبة كأصل أسطول.</summary>
public static class AutomotiveFleetOps
{
    /// <summary>
    /// Each call creates an Asset with a fresh Id, so calling it twice for one vehicle yields two
    /// distinct assets. Tenant, company and branch come from the parameters, not from the vehicle.
    /// Both acquisition and in-service dates take the vehicle's CreatedAt. Example: PurchaseCost 0
    /// and ListPrice 50000 give OriginalCost 50000 and SalvageValue 5000.00.
    /// </summary>
    public static Asset BuildFleetAsset(AutomotiveVehicle vehicle, Guid tenantId, Guid companyId, Guid? branchId)
    {
        var cost = vehicle.PurchaseCost > 0 ? vehicle.PurchaseCost : vehicle.ListPrice;
        return new Asset
        {
            Id = Guid.NewGuid(),
            TenantId = tenantId,
            CompanyId = companyId,
            BranchId = branchId,
            Code = "AST-" + vehicle.Code,
            Name = $"{vehicle.Make} {vehicle.Model}".Trim(),
            Category = "Fleet",
            Subcategory = vehicle.VehicleClass,
            SerialTag = vehicle.Vin,
            Barcode = vehicle.PlateNumber,
            Manufacturer = vehicle.Make,
            Model = vehicle.Model,
            Location = vehicle.PlateNumber,
            OriginalCost = cost,
            SalvageValue = Math.Round(cost * 0.1m, 2, MidpointRounding.AwayFromZero),
            UsefulLifeMonths = string.Equals(vehicle.VehicleClass, "Truck", StringComparison.OrdinalIgnoreCase) ? 84 : 60,
            AcquisitionDate = vehicle.CreatedAt,
            InServiceDate = vehicle.CreatedAt,
            Status = "InService",
            Notes = $"مركبة {vehicle.Code} — {vehicle.UsageMode}"
        };
    }

    /// <summary>
    /// The result is true when UsageMode is "TruckFleet" or VehicleClass is "Truck", both compared
    /// without case. A Truck in ShowroomSale mode therefore still qualifies, and neither cost nor
    /// an existing AssetId is checked.
    /// </summary>
    public static bool ShouldCapitalizeAsFleet(AutomotiveVehicle vehicle) =>
        string.Equals(vehicle.UsageMode, "TruckFleet", StringComparison.OrdinalIgnoreCase)
        || string.Equals(vehicle.VehicleClass, "Truck", StringComparison.OrdinalIgnoreCase);
}
