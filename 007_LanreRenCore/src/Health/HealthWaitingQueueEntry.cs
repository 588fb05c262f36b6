namespace LanreRen.Core.Health;

/// <summary>
/// A patient's place in the day's waiting queue; numbers come from HealthClinicDeepOps.NextQueueNumber.
/// </summary>
public sealed class HealthWaitingQueueEntry
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid PatientId { get; set; }
    public Guid? PractitionerId { get; set; }
    public Guid? AppointmentId { get; set; }
    public int QueueNumber { get; set; }
    public string Priority { get; set; } = "Normal";
    public DateTimeOffset CreatedAt { get; set; }
}
