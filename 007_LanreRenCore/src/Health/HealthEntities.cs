/*
 * Entity classes for a multi-activity health module: patients, triage, encounter lines,
 * prescriptions and pharmacy dispenses, payers and policies, pre-approvals, claims with their
 * lines and decision history, patient-scoped access tokens and supplier invoice links. The classes
 * hold no logic. HealthOps prices HealthEncounterLine rows against an InsurancePolicy and builds
 * an InsuranceClaim with one line per covered encounter line. It also checks each PharmacyDispense
 * against its HealthPrescription and then adds the dispensed quantities onto the prescription
 * lines. Records point at each other by Guid ids; the only object links are the Lines lists on
 * prescriptions, dispenses and claims and the claim's Rejections list.
 */
namespace LanreRen.Core.Health;

/// <summary>
/// Health &amp; Medical "super app" — generic domain model.
/// Activities (clinic, hospital, pharmacy, optical, dental, diagnostics,
/// rehab …) share patients → encounters → clinical docs → claims →
/// payer settlement. One engine, activity-specific templates on top.
/// </summary>
/// <remarks>
/// These tables follow the long-standing dynamic-module storage convention:
/// a generic <c>Payload</c> (JSON text) carries the template-defined fields,
/// while indexed columns promote the searchable ones (identity, money, codes).
/// That keeps new activities data-only — no migration per doctor nationwide
/// — while still giving real indexes for lists, filters and reporting.
/// </remarks>
public sealed class HealthPatient
{
    public Guid Id { get; set; }
    /// <summary>
    /// Tenant, company and branch ids scope each top-level record here; BuildClaim copies them from
    /// the encounter onto a new claim.
    /// </summary>
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid BranchId { get; set; }
    /// <summary>
    /// The display number is separate from the Guid key and is never generated in these classes;
    /// callers supply it, as they do for the claim number passed to BuildClaim.
    /// </summary>
    public string Number { get; set; } = "";
    public string? NationalId { get; set; }
    public string FullName { get; set; } = "";
    public DateOnly? BirthDate { get; set; }
    public string? Gender { get; set; }
    public string? BloodType { get; set; }
    public string? Nationality { get; set; }
    public string? Payload { get; set; }
    /// <summary>
    /// A new patient starts as Active unless the creator sets another status.
    /// </summary>
    public string Status { get; set; } = "Active";
    public DateTimeOffset CreatedAt { get; set; }
    public Guid? CreatedByUserId { get; set; }
}

public sealed class HealthTriage
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid BranchId { get; set; }
    public string Number { get; set; } = "";
    public Guid PatientId { get; set; }
    /// <summary>
    /// Triage starts in Waiting; Priority is a plain int with no range enforced here.
    /// </summary>
    public string Status { get; set; } = "Waiting";
    public int Priority { get; set; }
    public string? ChiefComplaint { get; set; }
    /// <summary>
    /// The vitals are nullable so that a triage can be saved before measurements are taken; an
    /// unset value stays null rather than 0.
    /// </summary>
    public decimal? WeightKg { get; set; }
    public decimal? HeightCm { get; set; }
    public int? Systolic { get; set; }
    public int? Diastolic { get; set; }
    public decimal? Temperature { get; set; }
    public string? Payload { get; set; }
    public Guid? NurseUserId { get; set; }
}

public sealed class HealthEncounterLine
{
    public Guid Id { get; set; }
    /// <summary>
    /// Each line belongs to one encounter; HealthOps walks the encounter's Lines list in order, and
    /// that order matters for sharing the annual limit.
    /// </summary>
    public Guid EncounterId { get; set; }
    public Guid? ServiceId { get; set; }
    public Guid? ProductId { get; set; }
    /// <summary>Consultation, Procedure, Lab, Radiology, Medication, Nursing, Room, Consumable, Package, Device.</summary>
    public string? Category { get; set; }
    public string Description { get; set; } = "";
    /// <summary>
    /// BuildClaim sends BillingCode to the payer and falls back to this Code when BillingCode is
    /// null.
    /// </summary>
    public string? Code { get; set; }
    /// <summary>Payer-recognized billing code used on claims.</summary>
    public string? BillingCode { get; set; }
    /// <summary>
    /// Defaults to one unit; ApplyEncounterTotals also resets any zero or negative quantity to 1,
    /// so a line entered with 0 is billed as one unit.
    /// </summary>
    public decimal Quantity { get; set; } = 1m;
    public decimal UnitPrice { get; set; }
    /// <summary>
    /// Derived, not entered: ApplyEncounterTotals overwrites it with Quantity × UnitPrice, treating
    /// a negative price as 0 and rounding to 2 places, e.g. 3 × 12.335 = 37.005 → 37.01.
    /// </summary>
    public decimal GrossAmount { get; set; }
    /// <summary>
    /// DiscountPercent is the input. DiscountAmount is recomputed from it after the percent is
    /// clamped to 0–100.
    /// </summary>
    public decimal DiscountPercent { get; set; }
    public decimal DiscountAmount { get; set; }
    /// <summary>
    /// CoveragePercent, PayerShare, PatientShare, IsCovered and ExclusionReason are outputs of
    /// HealthOps.Split and are rewritten on every recompute. PayerShare + PatientShare equals gross
    /// minus discount, and VAT sits outside both.
    /// </summary>
    public decimal CoveragePercent { get; set; }
    public decimal PayerShare { get; set; }
    public decimal PatientShare { get; set; }
    public bool IsCovered { get; set; } = true;
    /// <summary>
    /// Receives ServiceNotInsurable, NoActivePolicy, CategoryExcluded or ZeroPayerShare, or null
    /// when the payer share is positive.
    /// </summary>
    public string? ExclusionReason { get; set; }
    /// <summary>
    /// False makes Split return before any policy check, so the whole after-discount amount goes to
    /// the patient.
    /// </summary>
    public bool IsInsurable { get; set; } = true;
    /// <summary>
    /// Key into the approvals dictionary given to ApplyEncounterTotals; a match caps this line's
    /// payer share at the approved amount. A null here fails ValidateApprovalRequirement for
    /// services on its approval list.
    /// </summary>
    public Guid? ApprovalId { get; set; }
    /// <summary>
    /// The VAT percent is clamped to 0–100 and applied to the after-discount amount; NetAmount =
    /// after-discount + VAT, whatever the payer/patient split. Example: gross 200, 10% discount,
    /// 15% VAT → 180 × 0.15 = 27 VAT, net 207.
    /// </summary>
    public decimal VatPercent { get; set; }
    public decimal VatAmount { get; set; }
    public decimal NetAmount { get; set; }
    public int SortOrder { get; set; }
}

/// <summary>
/// ValidateDispense refuses to dispense when Status is Cancelled or Draft (case-insensitive) or
/// ValidUntil has passed. ApplyDispenseToPrescription moves Status to PartiallyDispensed or
/// Dispensed based on the line quantities.
/// </summary>
public sealed class HealthPrescription
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid BranchId { get; set; }
    public string Number { get; set; } = "";
    public Guid PatientId { get; set; }
    public Guid EncounterId { get; set; }
    public Guid? PractitionerId { get; set; }
    public DateTimeOffset IssuedAt { get; set; }
    /// <summary>
    /// Null means no expiry. The check is strictly now &gt; ValidUntil, so the exact instant is
    /// still valid.
    /// </summary>
    public DateTimeOffset? ValidUntil { get; set; }
    public string? Notes { get; set; }
    public string? Diagnosis { get; set; }
    /// <summary>Draft, Issued, PartiallyDispensed, Dispensed, Cancelled, Expired.</summary>
    public string Status { get; set; } = "Issued";
    public Guid? WarehouseId { get; set; }
    /// <summary>Outpatient, Inpatient, Emergency, Dental, Optical, Dermatology</summary>
    public string PrescriptionType { get; set; } = "Outpatient";
    public string? InstructionsJson { get; set; }
    /// <summary>
    /// Dispense lines find their prescription line by matching Id in this list.
    /// </summary>
    public List<HealthPrescriptionLine> Lines { get; set; } = [];
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }
}

public sealed class HealthPrescriptionLine
{
    public Guid Id { get; set; }
    public Guid PrescriptionId { get; set; }
    public Guid? ProductId { get; set; }
    public string DrugName { get; set; } = "";
    /// <summary>Formulary code — authoritative link to the item master catalog.</summary>
    public string? DrugCode { get; set; }
    public string? Strength { get; set; }
    public string? Form { get; set; }
    public string? Dose { get; set; }
    public string? Frequency { get; set; }
    public string? Route { get; set; }
    public int? DurationDays { get; set; }
    /// <summary>
    /// Remaining = Quantity − DispensedQuantity. Example: 30 prescribed with 20 already dispensed;
    /// a dispense asking 15 for this line fails, while 10 passes and raises DispensedQuantity to
    /// 30.
    /// </summary>
    public decimal Quantity { get; set; }
    public decimal DispensedQuantity { get; set; }
    /// <summary>
    /// ValidateDispense reads this flag on the prescription line to demand a batch code on the
    /// matching dispense line.
    /// </summary>
    public bool IsControlled { get; set; }
    public string? Instructions { get; set; }
    /// <summary>Clinician override tag. NULL = no override recorded.</summary>
    public string? OverrideCode { get; set; }
    public string? OverrideReason { get; set; }
    public Guid? OverrideByUserId { get; set; }
    public DateTimeOffset? OverrideAt { get; set; }
}

/// <summary>
/// One pharmacy issue against a prescription from one warehouse; ValidateDispense gates it, and
/// ApplyDispenseTotals fills in its amounts.
/// </summary>
public sealed class PharmacyDispense
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid BranchId { get; set; }
    public string Number { get; set; } = "";
    public Guid PrescriptionId { get; set; }
    public Guid PatientId { get; set; }
    public Guid WarehouseId { get; set; }
    public Guid? EncounterId { get; set; }
    public DateTimeOffset DispensedAt { get; set; }
    public Guid? DispensedByUserId { get; set; }
    /// <summary>
    /// Set by ApplyDispenseTotals with one coverage percent for the whole dispense rather than
    /// through Split, e.g. gross 150 at 80% → payer 120, patient 30.
    /// </summary>
    public decimal GrossAmount { get; set; }
    public decimal PayerShare { get; set; }
    public decimal PatientShare { get; set; }
    public Guid? StockOpsDocumentId { get; set; }
    public Guid? InvoiceId { get; set; }
    /// <summary>
    /// A dispense defaults to Completed rather than a pending state.
    /// </summary>
    public string Status { get; set; } = "Completed";
    public string? Notes { get; set; }
    public List<PharmacyDispenseLine> Lines { get; set; } = [];
}

public sealed class PharmacyDispenseLine
{
    public Guid Id { get; set; }
    public Guid DispenseId { get; set; }
    /// <summary>
    /// A null id still gets the quantity and expiry checks, but skips the remaining-quantity and
    /// controlled-drug checks and is never added to a prescription line.
    /// </summary>
    public Guid? PrescriptionLineId { get; set; }
    public Guid ProductId { get; set; }
    public string DrugName { get; set; } = "";
    /// <summary>
    /// Required when the linked prescription line is controlled; it also appears in the
    /// expired-batch failure message.
    /// </summary>
    public string? BatchCode { get; set; }
    /// <summary>
    /// An expiry at or before now rejects the dispense; IsExpired uses the same boundary.
    /// </summary>
    public DateTimeOffset? ExpiryDate { get; set; }
    public decimal Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    /// <summary>
    /// Amount = max(0, Quantity) × max(0, UnitPrice), rounded to 2 places.
    /// </summary>
    public decimal Amount { get; set; }
    public bool IsControlled { get; set; }
    /// <summary>PharmacistReview or Reversed.</summary>
    public string? ClinicalOverride { get; set; }
    public Guid? OverriddenByUserId { get; set; }
    public DateTimeOffset? OverriddenAt { get; set; }
}

public sealed class InsurancePayer
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid BranchId { get; set; }
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public string? LocalName { get; set; }
    /// <summary>Insurance, CorporatePanel, Government, Activity, SelfPay</summary>
    public string PayerType { get; set; } = "Insurance";
    public string? ContactInfo { get; set; }
    public string? PayerLicense { get; set; }
    /// <summary>Manual, Portal or Nphies.</summary>
    public string SubmissionMode { get; set; } = "Manual";
    /// <summary>
    /// 0 to 100 percentages offered by the payer unless a policy says otherwise.
    /// </summary>
    public decimal DefaultCoveragePercent { get; set; } = 100m;
    public decimal DefaultDiscountPercent { get; set; }
    /// <summary>Standard_Upload or Unified_Clinical_Access.</summary>
    public string IntegrationMode { get; set; } = "Standard_Upload";
    public bool RequiresManualNotification { get; set; }
    /// <summary>
    /// Zero or negative turns the submission window off. Otherwise a claim fails when more than
    /// this many days, fractions included, have passed since its ServiceDate.
    /// </summary>
    public int ClaimGraceDays { get; set; }
    public string? UnifiedAccessId { get; set; }
    public string AccessLevel { get; set; } = "Basic";
    public bool RiskFlag { get; set; }
    public bool ValueBasedAgreement { get; set; }
    public string? Payload { get; set; }
    public bool IsActive { get; set; } = true;
    /// <summary>Active, Inactive, Suspended or Expired.</summary>
    public string Status { get; set; } = "Active";
}

/// <summary>
/// Coverage terms for one patient with one payer; Split reads the limits, deductible, copay,
/// coverage and exclusions for every encounter line.
/// </summary>
public sealed class InsurancePolicy
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid BranchId { get; set; }
    public Guid PayerId { get; set; }
    public Guid PatientId { get; set; }
    public string PolicyNumber { get; set; } = "";
    public string? MemberNumber { get; set; }
    public string PolicyClass { get; set; } = "Standard";
    /// <summary>
    /// IsPolicyActive checks Status and ValidFrom/ValidTo, not these dates.
    /// </summary>
    public DateOnly? StartDate { get; set; }
    public DateOnly? EndDate { get; set; }
    /// <summary>Active, Expired, Suspended, Exhausted.</summary>
    public string Status { get; set; } = "Active";
    /// <summary>
    /// Zero or negative means no cap. Otherwise the remaining limit is AnnualLimit −
    /// ConsumedAmount, floored at 0; e.g. a 5000 limit with 4800 consumed leaves 200 for payer
    /// shares.
    /// </summary>
    public decimal AnnualLimit { get; set; }
    public decimal ConsumedAmount { get; set; }
    /// <summary>
    /// Deductible − DeductibleConsumed, floored at 0, is taken off a line's after-discount amount
    /// before coverage applies.
    /// </summary>
    public decimal Deductible { get; set; }
    public decimal DeductibleConsumed { get; set; }
    /// <summary>
    /// The fixed copay plus CopayPercent of the claimable amount is subtracted from the payer
    /// share, which never goes below 0.
    /// </summary>
    public decimal CopayFixed { get; set; }
    public decimal CopayPercent { get; set; }
    /// <summary>
    /// Clamped to 0–100 when used.
    /// </summary>
    public decimal CoveragePercent { get; set; } = 100m;
    /// <summary>
    /// Zero turns the check off. Otherwise an encounter PayerShare above this value fails
    /// ValidateApprovalRequirement unless some line carries an ApprovalId.
    /// </summary>
    public decimal ApprovalThreshold { get; set; }
    /// <summary>
    /// A comma-separated list that is trimmed and matched case-insensitively against a line's
    /// Category; e.g. "Dental, Optical" excludes a line whose category is optical.
    /// </summary>
    public string? ExcludedCategories { get; set; }
    public string? ExcludedServices { get; set; }
    /// <summary>
    /// Both bounds are inclusive, and a null bound leaves that side open.
    /// </summary>
    public DateTimeOffset? ValidFrom { get; set; }
    public DateTimeOffset? ValidTo { get; set; }
    public string? Notes { get; set; }
}

public sealed class PreApprovalRequest
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid BranchId { get; set; }
    public string Number { get; set; } = "";
    public Guid PatientId { get; set; }
    public Guid PayerId { get; set; }
    public Guid? PolicyId { get; set; }
    public Guid? EncounterId { get; set; }
    public Guid? ServiceId { get; set; }
    public Guid? MedicationId { get; set; }
    public string RequestedService { get; set; } = "";
    public DateOnly? RequestDate { get; set; }
    /// <summary>Pending, Approved, Rejected, Expired, Cancelled.</summary>
    public string Status { get; set; } = "Pending";
    public decimal? ApprovedAmount { get; set; }
    public string? AuthorizationCode { get; set; }
    public string? RejectionReason { get; set; }
    public DateTimeOffset? SubmittedAt { get; set; }
    public DateTimeOffset? ResolvedAt { get; set; }
    public DateTimeOffset? ValidUntil { get; set; }
    public bool DigitalLock { get; set; }
    public string Channel { get; set; } = "Email";
    public string Priority { get; set; } = "Routine";
    public string? ClinicalJustification { get; set; }
}

/// <summary>
/// Claim header; BuildClaim creates it as Draft from one encounter and one policy.
/// </summary>
public sealed class InsuranceClaim
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    /// <summary>
    /// Set to Guid.Empty when the source encounter has no branch.
    /// </summary>
    public Guid BranchId { get; set; }
    public Guid PayerId { get; set; }
    public Guid PolicyId { get; set; }
    public Guid PatientId { get; set; }
    public Guid? EncounterId { get; set; }
    public Guid? InvoiceId { get; set; }
    public string Number { get; set; } = "";
    public string? PayerClaimReference { get; set; }
    /// <summary>Draft, Submitted, Acknowledged, InReview, Approved, PartiallyApproved, Rejected, Paid, Reopened, Cancelled.</summary>
    public string Status { get; set; } = "Draft";
    public DateTimeOffset? ServiceDate { get; set; }
    /// <summary>
    /// SubmittedAt is the first choice for ClaimAgeDays; ServiceDate and then CreatedAt follow.
    /// </summary>
    public DateTimeOffset? SubmittedAt { get; set; }
    /// <summary>
    /// ApplyClaimTotals sums the four line amounts into these fields. SettleClaim writes
    /// ApprovedAmount and RejectedAmount directly without touching the lines, so a later
    /// ApplyClaimTotals replaces them with the line sums.
    /// </summary>
    public decimal GrossAmount { get; set; }
    public decimal ClaimedAmount { get; set; }
    public decimal ApprovedAmount { get; set; }
    public decimal RejectedAmount { get; set; }
    /// <summary>
    /// BuildClaim copies PatientShare and DiscountAmount from the whole encounter, including
    /// uncovered lines, so they are not sums of the claim lines.
    /// </summary>
    public decimal PatientShare { get; set; }
    public decimal DiscountAmount { get; set; }
    /// <summary>
    /// SettleClaim sets this equal to the approved amount.
    /// </summary>
    public decimal SettledAmount { get; set; }
    public DateTimeOffset? SettledAt { get; set; }
    public string? SettlementReference { get; set; }
    public string? RejectionReason { get; set; }
    public int ResubmissionCount { get; set; }
    public string? S3ReceiptPath { get; set; }
    public string? Notes { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }
    public List<InsuranceClaimLine> Lines { get; set; } = [];
    public List<InsuranceClaimRejection> Rejections { get; set; } = [];
}

public sealed class InsuranceClaimLine
{
    public Guid Id { get; set; }
    public Guid ClaimId { get; set; }
    /// <summary>
    /// Points back to the encounter line the claim line was built from.
    /// </summary>
    public Guid? EncounterLineId { get; set; }
    public string? BillingCode { get; set; } = "";
    public string? Description { get; set; }
    public decimal Quantity { get; set; } = 1m;
    public decimal GrossAmount { get; set; }
    /// <summary>
    /// BuildClaim sets ClaimedAmount to the source line's PayerShare, while GrossAmount keeps the
    /// full line gross, so claimed is usually lower.
    /// </summary>
    public decimal ClaimedAmount { get; set; }
    public decimal ApprovedAmount { get; set; }
    public decimal RejectedAmount { get; set; }
    public string? RejectionCode { get; set; }
    public string? RejectionReason { get; set; }
}

/// <summary>Immutable timeline of payer decisions per claim.</summary>
public sealed class InsuranceClaimRejection
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid ClaimId { get; set; }
    public DateTimeOffset OccurredAt { get; set; }
    /// <summary>Submitted, Acknowledged, Rejected, Approved, PartialApprove, Adjustment, Resubmitted</summary>
    public string EventType { get; set; } = "";
    public string? RejectionCode { get; set; }
    public string? ReasonGroup { get; set; }
    public Guid? LineId { get; set; }
    public decimal? AdjustAmount { get; set; }
    public string? Note { get; set; }
    public Guid? ActorUserId { get; set; }
    public int? SlaAgeDays { get; set; }
}

public sealed class HealthAccessToken
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid BranchId { get; set; }
    /// <summary>
    /// Each token is bound to one patient, since PatientId is not nullable.
    /// </summary>
    public Guid PatientId { get; set; }
    /// <summary>registration, triage, encounter:read, lab:run, prescription:read, prescription:dispense, clinical:write, int:write</summary>
    public string Scope { get; set; } = "registration";
    public string TokenHash { get; set; } = "";
    public DateTimeOffset ValidUntil { get; set; }
    public Guid IssuedByUserId { get; set; }
    public bool IsRevoked { get; set; }
}

/// <summary>
/// Links an encounter to a purchase-side invoice id; Status starts as Linked.
/// </summary>
public sealed class HealthSupplierInvoiceLink
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid BranchId { get; set; }
    public Guid EncounterId { get; set; }
    public Guid PurchaseSideInvoiceId { get; set; }
    public string Status { get; set; } = "Linked";
    public DateTimeOffset LinkedAt { get; set; }
    public Guid? LinkedByUserId { get; set; }
}
