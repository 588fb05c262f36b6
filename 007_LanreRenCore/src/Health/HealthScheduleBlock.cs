namespace LanreRen.Core.Health;

/// <summary>
/// A leave or blocked period of a practitioner; appointments overlapping it are refused.
/// </summary>
public sealed class HealthScheduleBlock
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid PractitionerId { get; set; }
    public DateTimeOffset StartAt { get; set; }
    public DateTimeOffset EndAt { get; set; }
    public string? Reason { get; set; }
}
