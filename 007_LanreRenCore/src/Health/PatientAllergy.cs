/*
 * One recorded allergy for a patient: the substance, an optional reaction and notes, with Severity
 * defaulting to High, as in DrugInteraction.
 */
namespace LanreRen.Core.Health;

public sealed class PatientAllergy
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid PatientId { get; set; }
    public string Substance { get; set; } = string.Empty;
    public string Severity { get; set; } = "High";
    public string? Reaction { get; set; }
    public string? Notes { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
}
