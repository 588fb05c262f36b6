namespace LanreRen.Core.Health;

/// <summary>
/// One weekly working window of a practitioner. DayOfWeek uses Sunday as 0; the window is
/// half-open, StartTime included and EndTime excluded.
/// </summary>
public sealed class HealthPractitionerSchedule
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid PractitionerId { get; set; }
    public int DayOfWeek { get; set; }
    public TimeOnly StartTime { get; set; }
    public TimeOnly EndTime { get; set; }
    public bool IsActive { get; set; } = true;
}
