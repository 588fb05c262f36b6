/*
 * Mutable state of one booked visit: patient and practitioner, service and specialty, room, the
 * StartAt to EndAt span, and a Status string with confirm and check-in timestamps and reasons for
 * cancel, reschedule and no-show.
 */
namespace LanreRen.Core.Health;

public sealed class HealthAppointment
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid PatientId { get; set; }
    public Guid PractitionerId { get; set; }
    public Guid? ServiceId { get; set; }
    public string? SpecialtyCode { get; set; }
    public string Number { get; set; } = string.Empty;
    public string? BookingChannel { get; set; }
    public string Status { get; set; } = "Scheduled";
    public string EncounterType { get; set; } = "Outpatient";
    public string? Room { get; set; }
    public Guid? RoomId { get; set; }
    /// <summary>
    /// HealthClinicDeepOps.ValidateWithinSchedule checks only StartAt's weekday and clock time
    /// against working hours, while both StartAt and EndAt are tested for overlap with blocks.
    /// </summary>
    public DateTimeOffset StartAt { get; set; }
    public DateTimeOffset EndAt { get; set; }
    public DateTimeOffset? ConfirmedAt { get; set; }
    public DateTimeOffset? CheckedInAt { get; set; }
    public int? QueueNumber { get; set; }
    public Guid? EncounterId { get; set; }
    public Guid? PreviousAppointmentId { get; set; }
    public Guid? AuthorizationId { get; set; }
    public string Priority { get; set; } = "Normal";
    public string? ChiefComplaintShort { get; set; }
    public string? Reason { get; set; }
    public string? CancellationReason { get; set; }
    public string? RescheduleReason { get; set; }
    public string? NoShowReason { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// When true, ValidateWithinSchedule returns success at once, skipping the working-hours and
    /// block checks.
    /// </summary>
    public bool AllowOverbook { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }
}
