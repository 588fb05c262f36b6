/*
 * Two records for a vehicle's operational history: events such as inspections or handovers with
 * optional party, employee and odometer reading, and status transitions with from/to values and an
 * optional source. Nothing here checks that FromStatus matches the vehicle's current Status, or
 * that a transition is allowed.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Automotive;

/// <summary>حدث دورة حياة المركبة التشغيلي — تسليم/استلام وفحص.</summary>
public sealed class AutomotiveVehicleEvent
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid VehicleId { get; set; }
    public string EventType { get; set; } = "Inspection";
    public DateTimeOffset OccurredAt { get; set; }
    public Guid? PartyId { get; set; }
    public Guid? EmployeeId { get; set; }
    /// <summary>
    /// Unlike the vehicle's own OdometerKm, this reading is nullable, so events without a reading
    /// stay null.
    /// </summary>
    public int? OdometerKm { get; set; }
    public string? Notes { get; set; }
}

/// <summary>سجل تغيير حالة المركبة — من/إلى + مصدر التشغيل.</summary>
public sealed class AutomotiveVehicleStatusChange
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid VehicleId { get; set; }
    /// <summary>
    /// From and to statuses default to empty strings and are free text, not tied to any fixed set
    /// of values.
    /// </summary>
    public string FromStatus { get; set; } = string.Empty;
    public string ToStatus { get; set; } = string.Empty;
    public DateTimeOffset ChangedAt { get; set; }
    public Guid? ChangedByUserId { get; set; }
    public string? Source { get; set; }
    public string? Notes { get; set; }
}
