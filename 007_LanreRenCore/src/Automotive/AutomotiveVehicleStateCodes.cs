/*
 * String constants for the status and type fields of automotive records: vehicles, reservations,
 * rentals, truck trips, commissions, financing, installment plans and their lines, vehicle
 * classes, usage modes, rental checklist phases and calendar events. Each value equals its member
 * name, so stored strings and constant names match one to one. Several strings recur across sets,
 * so a bare stored value does not say which record type it belongs to.
 */
namespace LanreRen.Core.Automotive;

/// <summary>AutomotiveVehicle.Status — authoritative vehicle lifecycle couplet.</summary>
public static class AutomotiveVehicleStatuses
{
    public const string Available = "Available";
    public const string Reserved = "Reserved";
    public const string Sold = "Sold";
    /// <summary>
    /// OnRent marks a vehicle that is out on a rental, which is a separate value from Reserved.
    /// </summary>
    public const string OnRent = "OnRent";
    /// <summary>
    /// The string "InTransit" is also used by AutomotiveTruckTripStates.InTransit, so read it
    /// against the field it came from.
    /// </summary>
    public const string InTransit = "InTransit";
    /// <summary>In workshop / depot maintenance — distinct from logistic transfer.</summary>
    public const string Maintenance = "Maintenance";
    public const string WrittenOff = "WrittenOff";
}

/// <summary>
/// Reservation state values. Draft, Active and Cancelled share their strings with the rental and
/// installment state sets.
/// </summary>
public static class AutomotiveReservationStates
{
    public const string Draft = "Draft";
    public const string Active = "Active";
    public const string Converted = "Converted";
    public const string Cancelled = "Cancelled";
    public const string Expired = "Expired";
}

/// <summary>
/// Rental agreement state values. Returned and Closed are separate values, so a returned vehicle's
/// rental is not Closed by that string alone.
/// </summary>
public static class AutomotiveRentalStates
{
    public const string Draft = "Draft";
    public const string Confirmed = "Confirmed";
    public const string Active = "Active";
    public const string Returned = "Returned";
    public const string Closed = "Closed";
    public const string Cancelled = "Cancelled";
}

/// <summary>
/// Truck trip state values. Settled is a value distinct from Delivered.
/// </summary>
public static class AutomotiveTruckTripStates
{
    public const string Planned = "Planned";
    public const string Dispatched = "Dispatched";
    public const string InTransit = "InTransit";
    public const string Delivered = "Delivered";
    public const string Settled = "Settled";
    public const string Cancelled = "Cancelled";
}

/// <summary>
/// Commission state values for an accrued, paid or cancelled commission.
/// </summary>
public static class AutomotiveCommissionStates
{
    public const string Accrued = "Accrued";
    public const string Paid = "Paid";
    public const string Cancelled = "Cancelled";
}

/// <summary>
/// Financing mode values for a sale: Internal or ExternalFinance.
/// </summary>
public static class AutomotiveFinancingModes
{
    public const string Internal = "Internal";
    public const string ExternalFinance = "ExternalFinance";
}

/// <summary>
/// Plan-level state values for an installment schedule, kept apart from the per-line states below.
/// </summary>
public static class AutomotiveInstallmentStates
{
    public const string Draft = "Draft";
    public const string Active = "Active";
    public const string Completed = "Completed";
    public const string Defaulted = "Defaulted";
    public const string Cancelled = "Cancelled";
}

/// <summary>
/// Per-line payment state values. PartiallyPaid and Overdue are values distinct from Pending and
/// Paid.
/// </summary>
public static class AutomotiveInstallmentLineStates
{
    public const string Pending = "Pending";
    public const string PartiallyPaid = "PartiallyPaid";
    public const string Paid = "Paid";
    public const string Overdue = "Overdue";
}

/// <summary>Vehicle class buckets (distinct from CRM activity / commercial grade).</summary>
public static class AutomotiveVehicleClasses
{
    public const string Car = "Car";
    public const string Truck = "Truck";
    public const string Van = "Van";
    public const string Bus = "Bus";
}

/// <summary>
/// Mixed is a fourth usage mode alongside showroom sale, rental and truck fleet.
/// </summary>
public static class AutomotiveVehicleUsageModes
{
    public const string ShowroomSale = "ShowroomSale";
    public const string Rental = "Rental";
    /// <summary>Owned and operated as freight / fleet asset (job or haul).</summary>
    public const string TruckFleet = "TruckFleet";
    public const string Mixed = "Mixed";
}

public static class AutomotiveRentalChecklistPhases
{
    public const string Handover = "Handover";
    public const string Return = "Return";
}

/// <summary>Calendar / CRM style event rows — not for vehicle status.</summary>
public static class AutomotiveEventTypes
{
    public const string TestDrive = "TestDrive";
    public const string ShowroomTransfer = "ShowroomTransfer";
    public const string Inspection = "Inspection";
    /// <summary>
    /// The string "Maintenance" equals AutomotiveVehicleStatuses.Maintenance, so which set applies
    /// depends on the field being read.
    /// </summary>
    public const string Maintenance = "Maintenance";
    public const string Registration = "Registration";
    public const string PurchaseReceive = "PurchaseReceive";
}
