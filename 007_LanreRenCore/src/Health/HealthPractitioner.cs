/*
 * Profile of one clinician in a company, optionally linked to an employee and a user, with license
 * data, commission, booking settings and a Status string.
 */
namespace LanreRen.Core.Health;

public sealed class HealthPractitioner
{
    /// <summary>
    /// ValidateWithinSchedule matches schedule blocks against this Id.
    /// </summary>
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid? EmployeeId { get; set; }
    public Guid? UserId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Specialty { get; set; }
    public string? SubSpecialties { get; set; }
    public string? LicenseNumber { get; set; }
    public DateTimeOffset? LicenseExpiry { get; set; }
    public decimal CommissionPercent { get; set; }
    /// <summary>
    /// The default slot is 15 minutes, with no buffer between slots.
    /// </summary>
    public int SlotMinutes { get; set; } = 15;
    public int BufferMinutes { get; set; }
    public int MaxDailyAppointments { get; set; }
    public Guid? DefaultRoomId { get; set; }
    public string? ContractType { get; set; }
    public string Status { get; set; } = "Active";
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }
}
