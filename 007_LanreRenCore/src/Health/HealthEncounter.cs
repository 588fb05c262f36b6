/*
 * One clinical visit for a patient and practitioner, optionally tied to an appointment and
 * insurance policy, holding its Status and time span, clinical notes, vital signs, charge totals,
 * invoice and claim links, and its charge lines.
 */
namespace LanreRen.Core.Health;

public sealed class HealthEncounter
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid PatientId { get; set; }
    public Guid PractitionerId { get; set; }
    public Guid? AppointmentId { get; set; }
    public Guid? PolicyId { get; set; }
    public string Number { get; set; } = string.Empty;
    public string EncounterType { get; set; } = "Outpatient";
    public string Status { get; set; } = "Open";
    public DateTimeOffset StartedAt { get; set; }
    public DateTimeOffset? ClosedAt { get; set; }
    public string? ChiefComplaint { get; set; }
    public string? Diagnosis { get; set; }
    public string? DiagnosisCodes { get; set; }
    public string? TreatmentPlan { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Vitals are non-nullable, so an encounter with none recorded holds 0 in each rather than
    /// null.
    /// </summary>
    public decimal Temperature { get; set; }
    public int BloodPressureSystolic { get; set; }
    public int BloodPressureDiastolic { get; set; }
    public int Pulse { get; set; }
    public int RespiratoryRate { get; set; }
    public decimal OxygenSaturation { get; set; }
    public decimal WeightKg { get; set; }
    public decimal HeightCm { get; set; }
    /// <summary>
    /// Bmi is stored, not derived here; whoever sets it keeps it in step with WeightKg and
    /// HeightCm, e.g. 70 kg at 175 cm gives about 22.9.
    /// </summary>
    public decimal Bmi { get; set; }
    /// <summary>
    /// The money fields are plain values; this type neither computes them nor enforces any sum
    /// among them.
    /// </summary>
    public decimal GrossAmount { get; set; }
    public decimal DiscountAmount { get; set; }
    public decimal PayerShare { get; set; }
    public decimal PatientShare { get; set; }
    public decimal VatAmount { get; set; }
    public decimal NetAmount { get; set; }
    public Guid? InvoiceId { get; set; }
    public Guid? ClaimId { get; set; }
    public string? SpecialtyCode { get; set; }
    public string? ClinicalDataJson { get; set; }
    /// <summary>
    /// Initialised to an empty list, so Lines is never null on a new encounter.
    /// </summary>
    public List<HealthEncounterLine> Lines { get; set; } = new();
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }
}
