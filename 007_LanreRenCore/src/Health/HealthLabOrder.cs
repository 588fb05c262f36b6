namespace LanreRen.Core.Health;

/// <summary>
/// A laboratory or radiology order for a patient, with its results. NormalizeLabOrder refuses to
/// verify an order that has no results.
/// </summary>
public sealed class HealthLabOrder
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid PatientId { get; set; }
    public Guid? PractitionerId { get; set; }
    public Guid? EncounterId { get; set; }
    public string Number { get; set; } = string.Empty;
    /// <summary>Laboratory or Radiology.</summary>
    public string Modality { get; set; } = "Laboratory";
    /// <summary>Routine, Urgent or Stat.</summary>
    public string Priority { get; set; } = "Routine";
    /// <summary>Ordered, Collected, InProgress, Resulted, Verified or Cancelled.</summary>
    public string Status { get; set; } = "Ordered";
    public string? SampleCode { get; set; }
    public string? ClinicalNotes { get; set; }
    public string? Impression { get; set; }
    public DateTimeOffset OrderedAt { get; set; }
    public DateTimeOffset? ResultedAt { get; set; }
    public DateTimeOffset? VerifiedAt { get; set; }
    public List<HealthLabResult> Results { get; set; } = new();
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }
}
