/*
 * Registration record for one patient in a company, with identity, contact, clinical summary and
 * primary policy fields.
 */
namespace LanreRen.Core.Health;

public sealed class Patient
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid? PartyId { get; set; }
    public string FileNumber { get; set; } = string.Empty;
    /// <summary>
    /// FindDuplicatePatients compares NationalId exactly but case-insensitively (the stored value
    /// is not trimmed), Phone by its last nine digits, Name by substring and BirthDate by calendar
    /// date; Name defaults to empty, so the substring test never meets null.
    /// </summary>
    public string Name { get; set; } = string.Empty;
    public string? LocalName { get; set; }
    public DateTimeOffset? BirthDate { get; set; }
    public string Gender { get; set; } = "Unknown";
    public string? NationalId { get; set; }
    public string? Nationality { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? Address { get; set; }
    public string? BloodType { get; set; }
    public string? Allergies { get; set; }
    public string? ChronicConditions { get; set; }
    public string? EmergencyContactName { get; set; }
    public string? EmergencyContactPhone { get; set; }
    public Guid? PrimaryPolicyId { get; set; }
    public string Status { get; set; } = "Active";
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }
}
