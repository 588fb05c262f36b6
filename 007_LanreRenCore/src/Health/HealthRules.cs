/*
 * Normalizes and validates health-module records before they are stored. Each Normalize method
 * rewrites the passed row in place: it trims text, turns blank optional text into null,
 * upper-cases codes and maps free-form status or type strings onto a fixed set of names. It then
 * checks its rules and returns Result.Ok or the first Result.Fail it meets. The Canonical helpers
 * and Clean are the shared steps those methods call, and lab orders also hand numeric results to
 * HealthOps.FlagResult. Because rewriting happens before checking, a row stays partly normalized
 * even when the call fails, and a failure inside a line loop leaves the later lines unrewritten.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Health;

public static class HealthRules
{
    /// <summary>
    /// Trims and upper-cases the input, then matches several spellings per state. Null, blank or
    /// unknown text falls to Scheduled, so " booked " and "xyz" both yield Scheduled, while
    /// "rescheduled" keeps its own value.
    /// </summary>
    public static string CanonicalAppointmentStatus(string? value) => value?.Trim().ToUpperInvariant() switch
    {
        "DRAFT" => "Draft",
        "BOOKED" or "SCHEDULED" => "Scheduled",
        "CONFIRMED" => "Confirmed",
        "ARRIVED" => "Arrived",
        "CHECKEDIN" or "CHECKED_IN" => "CheckedIn",
        "WAITING" => "Waiting",
        "INPROGRESS" or "IN_PROGRESS" or "INCONSULTATION" => "InProgress",
        "COMPLETED" => "Completed",
        "NOSHOW" or "NO_SHOW" or "DIDNOTATTEND" => "NoShow",
        "CANCELLED" or "CANCELED" => "Cancelled",
        "RESCHEDULED" => "Rescheduled",
        _ => "Scheduled"
    };

    /// <summary>
    /// Follows the same pattern as the appointment mapping: any value other than the listed
    /// follow-up, emergency, inpatient or telemedicine spellings, null included, becomes
    /// Outpatient.
    /// </summary>
    public static string CanonicalEncounterType(string? value) => value?.Trim().ToUpperInvariant() switch
    {
        "FOLLOWUP" or "FOLLOW_UP" => "FollowUp",
        "EMERGENCY" => "Emergency",
        "INPATIENT" => "Inpatient",
        "TELEMEDICINE" => "Telemedicine",
        _ => "Outpatient"
    };

    /// <summary>
    /// Accepts short aliases such as LAB, DRUG and ROOM. Anything unrecognized, null included, is
    /// treated as Consultation.
    /// </summary>
    public static string CanonicalServiceCategory(string? value) => value?.Trim().ToUpperInvariant() switch
    {
        "PROCEDURE" => "Procedure",
        "LABORATORY" or "LAB" => "Laboratory",
        "RADIOLOGY" => "Radiology",
        "DENTAL" => "Dental",
        "PHYSIO" or "PHYSIOTHERAPY" => "Physiotherapy",
        "MEDICINE" or "DRUG" => "Medicine",
        "SUPPLY" => "Supply",
        "ROOM" or "ROOMANDBOARD" => "RoomAndBoard",
        _ => "Consultation"
    };

    /// <summary>
    /// Besides M/F and the English words, one non-Latin word per gender is matched. Upper-casing
    /// leaves those words unchanged, so they must arrive exactly as written, apart from surrounding
    /// whitespace. Everything else becomes Unknown.
    /// </summary>
    public static string CanonicalGender(string? value) => value?.Trim().ToUpperInvariant() switch
    {
        "M" or "MALE" or "ذكر" => "Male",
        "F" or "FEMALE" or "أنثى" => "Female",
        _ => "Unknown"
    };

    /// <summary>
    /// Only the three listed inactive states are kept. Null, blank or any other text is taken as
    /// Active, so an unrecognized status reads as Active.
    /// </summary>
    public static string CanonicalActiveStatus(string? value) => value?.Trim().ToUpperInvariant() switch
    {
        "INACTIVE" => "Inactive",
        "SUSPENDED" => "Suspended",
        "EXPIRED" => "Expired",
        _ => "Active"
    };

    /// <summary>
    /// Collapses null, empty and whitespace-only text to null, so optional fields hold either
    /// trimmed content or null and never blanks.
    /// </summary>
    private static string? Clean(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    /// <summary>
    /// Required text (FileNumber, Name) is trimmed without a null check, so callers must supply
    /// non-null values, while optional text goes through Clean. The birth-date check runs before
    /// the required-field check, so a row with both a future birth date and a blank name reports
    /// the birth-date failure.
    /// </summary>
    public static Result NormalizePatient(Patient row)
    {
        // Upper-casing after trimming turns " ab12 " into "AB12".
        row.FileNumber = row.FileNumber.Trim().ToUpperInvariant();
        row.Name = row.Name.Trim();
        row.LocalName = Clean(row.LocalName);
        row.NationalId = Clean(row.NationalId);
        row.Nationality = Clean(row.Nationality);
        row.Phone = Clean(row.Phone);
        // Email is lower-cased only after cleaning, so the null-conditional keeps a blank email as
        // null instead of dereferencing it.
        row.Email = Clean(row.Email)?.ToLowerInvariant();
        row.Address = Clean(row.Address);
        row.BloodType = Clean(row.BloodType)?.ToUpperInvariant();
        row.Allergies = Clean(row.Allergies);
        row.ChronicConditions = Clean(row.ChronicConditions);
        row.EmergencyContactName = Clean(row.EmergencyContactName);
        row.EmergencyContactPhone = Clean(row.EmergencyContactPhone);
        row.Gender = CanonicalGender(row.Gender);
        row.Status = CanonicalActiveStatus(row.Status);
        // Compares against the current UTC instant. A birth date equal to now passes, and only
        // strictly later values fail.
        if (row.BirthDate.HasValue && row.BirthDate.GetValueOrDefault() > DateTimeOffset.UtcNow)
            return Result.Fail("VALIDATION", "تاريخ الميلاد لا يمكن أن يكون في المستقبل.");
        return !string.IsNullOrWhiteSpace(row.FileNumber) && !string.IsNullOrWhiteSpace(row.Name)
            ? Result.Ok()
            : Result.Fail("VALIDATION", "رقم الملف واسم المريض مطلوبان.");
    }

    /// <summary>
    /// Normalizes a practitioner's code, name and status and enforces a 0–100 commission. A
    /// commission failure is reported before a missing code or name.
    /// </summary>
    public static Result NormalizePractitioner(HealthPractitioner row)
    {
        row.Code = row.Code.Trim().ToUpperInvariant();
        row.Name = row.Name.Trim();
        row.Specialty = Clean(row.Specialty);
        row.LicenseNumber = Clean(row.LicenseNumber);
        row.Status = CanonicalActiveStatus(row.Status);
        // Non-positive slot lengths default to 15 minutes, so 0 or -5 becomes 15 while 20 is kept.
        row.SlotMinutes = row.SlotMinutes <= 0 ? 15 : row.SlotMinutes;
        // The relational pattern makes the bounds inclusive: 0 and 100 pass, while -1 and 100.5
        // fail.
        if (row.CommissionPercent is < 0 or > 100)
            return Result.Fail("VALIDATION", "نسبة عمولة الطبيب يجب أن تكون بين 0 و 100.");
        return !string.IsNullOrWhiteSpace(row.Code) && !string.IsNullOrWhiteSpace(row.Name)
            ? Result.Ok()
            : Result.Fail("VALIDATION", "كود واسم الطبيب مطلوبان.");
    }

    /// <summary>
    /// Has the same shape as practitioners, with a 15-minute default duration. The price check and
    /// then the VAT check run before the required code and name are checked.
    /// </summary>
    public static Result NormalizeService(ClinicService row)
    {
        row.Code = row.Code.Trim().ToUpperInvariant();
        row.Name = row.Name.Trim();
        row.LocalName = Clean(row.LocalName);
        row.BillingCode = Clean(row.BillingCode)?.ToUpperInvariant();
        row.Category = CanonicalServiceCategory(row.Category);
        row.Status = CanonicalActiveStatus(row.Status);
        row.DurationMinutes = row.DurationMinutes <= 0 ? 15 : row.DurationMinutes;
        if (row.Price < 0)
            return Result.Fail("VALIDATION", "سعر الخدمة لا يمكن أن يكون سالباً.");
        if (row.VatPercent is < 0 or > 100)
            return Result.Fail("VALIDATION", "نسبة الضريبة يجب أن تكون بين 0 و 100.");
        return !string.IsNullOrWhiteSpace(row.Code) && !string.IsNullOrWhiteSpace(row.Name)
            ? Result.Ok()
            : Result.Fail("VALIDATION", "كود واسم الخدمة الطبية مطلوبان.");
    }

    /// <summary>
    /// An appointment needs a number, a patient and a practitioner. The time check runs before
    /// these and so is reported first.
    /// </summary>
    public static Result NormalizeAppointment(HealthAppointment row)
    {
        row.Number = row.Number.Trim().ToUpperInvariant();
        row.Room = Clean(row.Room);
        row.Reason = Clean(row.Reason);
        row.Notes = Clean(row.Notes);
        row.Status = CanonicalAppointmentStatus(row.Status);
        row.EncounterType = CanonicalEncounterType(row.EncounterType);
        // Equal start and end times also fail, so a zero-length appointment is rejected.
        if (row.EndAt <= row.StartAt)
            return Result.Fail("VALIDATION", "نهاية الموعد يجب أن تكون بعد بدايته.");
        // Both ids are compared with Guid.Empty, so each must be assigned a non-empty value.
        return !string.IsNullOrWhiteSpace(row.Number) && row.PatientId != Guid.Empty && row.PractitionerId != Guid.Empty
            ? Result.Ok()
            : Result.Fail("VALIDATION", "رقم الموعد والمريض والطبيب مطلوبون.");
    }

    /// <summary>
    /// Header fields are rewritten before the line loop. The vital signs and the required
    /// references are checked only after every line has passed.
    /// </summary>
    public static Result NormalizeEncounter(HealthEncounter row)
    {
        row.Number = row.Number.Trim().ToUpperInvariant();
        row.ChiefComplaint = Clean(row.ChiefComplaint);
        row.Diagnosis = Clean(row.Diagnosis);
        row.DiagnosisCodes = Clean(row.DiagnosisCodes)?.ToUpperInvariant();
        row.TreatmentPlan = Clean(row.TreatmentPlan);
        row.Notes = Clean(row.Notes);
        row.EncounterType = CanonicalEncounterType(row.EncounterType);
        // Encounter status has its own small set of names. Anything unrecognized, null included,
        // becomes Open.
        row.Status = row.Status?.Trim().ToUpperInvariant() switch
        {
            "CLOSED" => "Closed",
            "BILLED" => "Billed",
            "CANCELLED" or "CANCELED" => "Cancelled",
            _ => "Open"
        };
        foreach (var line in row.Lines)
        {
            line.Description = line.Description.Trim();
            line.Code = Clean(line.Code)?.ToUpperInvariant();
            line.BillingCode = Clean(line.BillingCode)?.ToUpperInvariant();
            line.Category = CanonicalServiceCategory(line.Category);
            // A non-positive quantity is coerced to 1 rather than rejected, unlike prescription
            // and dispense lines, where it fails.
            if (line.Quantity <= 0) line.Quantity = 1;
            // Returns from inside the loop, so lines after the first negative price keep their raw
            // text.
            if (line.UnitPrice < 0) return Result.Fail("VALIDATION", "سعر بند الخدمة لا يمكن أن يكون سالباً.");
        }
        // Only negative vitals fail. Zero is accepted, so a value of 0 passes.
        if (row.Temperature < 0 || row.Pulse < 0 || row.WeightKg < 0 || row.HeightCm < 0)
            return Result.Fail("VALIDATION", "العلامات الحيوية لا يمكن أن تكون سالبة.");
        return !string.IsNullOrWhiteSpace(row.Number) && row.PatientId != Guid.Empty && row.PractitionerId != Guid.Empty
            ? Result.Ok()
            : Result.Fail("VALIDATION", "رقم الزيارة والمريض والطبيب مطلوبون.");
    }

    /// <summary>
    /// Prescription status defaults to Draft. Each line must name a drug, have a positive quantity
    /// and not have dispensed more than was prescribed.
    /// </summary>
    public static Result NormalizePrescription(HealthPrescription row)
    {
        row.Number = row.Number.Trim().ToUpperInvariant();
        row.Diagnosis = Clean(row.Diagnosis);
        row.Notes = Clean(row.Notes);
        row.Status = row.Status?.Trim().ToUpperInvariant() switch
        {
            "ISSUED" => "Issued",
            "PARTIALLYDISPENSED" or "PARTIALLY_DISPENSED" => "PartiallyDispensed",
            "DISPENSED" => "Dispensed",
            "CANCELLED" or "CANCELED" => "Cancelled",
            _ => "Draft"
        };
        foreach (var line in row.Lines)
        {
            line.DrugName = line.DrugName.Trim();
            line.Strength = Clean(line.Strength);
            line.Form = Clean(line.Form);
            line.Route = Clean(line.Route);
            line.Dose = Clean(line.Dose);
            line.Frequency = Clean(line.Frequency);
            line.Instructions = Clean(line.Instructions);
            if (string.IsNullOrWhiteSpace(line.DrugName))
                return Result.Fail("VALIDATION", "اسم الدواء مطلوب في كل بند.");
            if (line.Quantity <= 0)
                return Result.Fail("VALIDATION", $"كمية {line.DrugName} يجب أن تكون أكبر من صفر.");
            // Equality is allowed: prescribing 10 and dispensing 10 passes, while dispensing 11
            // fails.
            if (line.DispensedQuantity > line.Quantity)
                return Result.Fail("VALIDATION", $"الكمية المصروفة من {line.DrugName} تتجاوز الموصوفة.");
        }
        return !string.IsNullOrWhiteSpace(row.Number) && row.PatientId != Guid.Empty && row.PractitionerId != Guid.Empty
            ? Result.Ok()
            : Result.Fail("VALIDATION", "رقم الوصفة والمريض والطبيب مطلوبون.");
    }

    /// <summary>
    /// Normalizes the header and the result lines and computes a flag for numeric results. It
    /// requires a number and a patient but no practitioner.
    /// </summary>
    public static Result NormalizeLabOrder(HealthLabOrder row)
    {
        row.Number = row.Number.Trim().ToUpperInvariant();
        row.SampleCode = Clean(row.SampleCode)?.ToUpperInvariant();
        row.ClinicalNotes = Clean(row.ClinicalNotes);
        row.Impression = Clean(row.Impression);
        // Only "Radiology", in any case, maps to Radiology; every other modality, null included,
        // becomes Laboratory.
        row.Modality = string.Equals(row.Modality?.Trim(), "Radiology", StringComparison.OrdinalIgnoreCase)
            ? "Radiology"
            : "Laboratory";
        row.Priority = row.Priority?.Trim().ToUpperInvariant() switch
        {
            "URGENT" => "Urgent",
            "STAT" => "Stat",
            _ => "Routine"
        };
        row.Status = row.Status?.Trim().ToUpperInvariant() switch
        {
            "COLLECTED" => "Collected",
            "INPROGRESS" or "IN_PROGRESS" => "InProgress",
            "RESULTED" => "Resulted",
            "VERIFIED" => "Verified",
            "CANCELLED" or "CANCELED" => "Cancelled",
            _ => "Ordered"
        };
        foreach (var line in row.Results)
        {
            line.TestName = line.TestName.Trim();
            line.TestCode = Clean(line.TestCode)?.ToUpperInvariant();
            line.ResultValue = Clean(line.ResultValue);
            line.Unit = Clean(line.Unit);
            line.Notes = Clean(line.Notes);
            if (string.IsNullOrWhiteSpace(line.TestName))
                return Result.Fail("VALIDATION", "اسم الفحص مطلوب في كل نتيجة.");
            // The range is checked only when ReferenceHigh is positive. Low 5 with high 0 passes,
            // while low 5 with high 3 fails.
            if (line.ReferenceHigh > 0 && line.ReferenceLow > line.ReferenceHigh)
                return Result.Fail("VALIDATION", $"المدى المرجعي لفحص {line.TestName} غير صحيح.");
            // decimal.TryParse uses the current culture and returns false for null, so cleared or
            // non-numeric results keep whatever Flag they already had. A result of "7.2" with
            // range 4–6 reaches HealthOps.FlagResult as 7.2, 4, 6.
            if (decimal.TryParse(line.ResultValue, out var numeric))
                line.Flag = HealthOps.FlagResult(numeric, line.ReferenceLow, line.ReferenceHigh);
        }
        // Tests the canonical status set just above, so "verified" in any case with zero results
        // fails. The failure code is WORKFLOW rather than VALIDATION.
        if (string.Equals(row.Status, "Verified", StringComparison.Ordinal) && row.Results.Count == 0)
            return Result.Fail("WORKFLOW", "لا يمكن اعتماد طلب فحص بدون نتائج.");
        return !string.IsNullOrWhiteSpace(row.Number) && row.PatientId != Guid.Empty
            ? Result.Ok()
            : Result.Fail("VALIDATION", "رقم طلب الفحص والمريض مطلوبان.");
    }

    /// <summary>
    /// Payer grace days default to 60 when zero or negative. The coverage and discount percentages
    /// share one 0–100 check.
    /// </summary>
    public static Result NormalizePayer(InsurancePayer row)
    {
        row.Code = row.Code.Trim().ToUpperInvariant();
        row.Name = row.Name.Trim();
        row.LocalName = Clean(row.LocalName);
        row.PayerLicense = Clean(row.PayerLicense);
        row.Status = CanonicalActiveStatus(row.Status);
        // Three submission modes are recognized, and any unknown value, null included, becomes
        // Manual.
        row.SubmissionMode = row.SubmissionMode?.Trim().ToUpperInvariant() switch
        {
            "PORTAL" => "Portal",
            "NPHIES" => "Nphies",
            _ => "Manual"
        };
        row.ClaimGraceDays = row.ClaimGraceDays <= 0 ? 60 : row.ClaimGraceDays;
        if (row.DefaultCoveragePercent is < 0 or > 100 || row.DefaultDiscountPercent is < 0 or > 100)
            return Result.Fail("VALIDATION", "نسب التغطية والخصم يجب أن تكون بين 0 و 100.");
        return !string.IsNullOrWhiteSpace(row.Code) && !string.IsNullOrWhiteSpace(row.Name)
            ? Result.Ok()
            : Result.Fail("VALIDATION", "كود واسم جهة التأمين مطلوبان.");
    }

    /// <summary>
    /// Policy checks run in this order: percentages, non-negative amounts, consumed amount against
    /// the limit, date order, and finally the required number, patient and payer.
    /// </summary>
    public static Result NormalizePolicy(InsurancePolicy row)
    {
        row.PolicyNumber = row.PolicyNumber.Trim().ToUpperInvariant();
        row.MemberNumber = Clean(row.MemberNumber)?.ToUpperInvariant();
        // A blank class falls back to "Standard". A non-blank class is only trimmed and keeps its
        // case.
        row.PolicyClass = string.IsNullOrWhiteSpace(row.PolicyClass) ? "Standard" : row.PolicyClass.Trim();
        row.ExcludedCategories = Clean(row.ExcludedCategories);
        row.Status = CanonicalActiveStatus(row.Status);
        if (row.CoveragePercent is < 0 or > 100 || row.CopayPercent is < 0 or > 100)
            return Result.Fail("VALIDATION", "نسب التغطية والتحمل يجب أن تكون بين 0 و 100.");
        if (row.CopayFixed < 0 || row.Deductible < 0 || row.AnnualLimit < 0 || row.ApprovalThreshold < 0)
            return Result.Fail("VALIDATION", "قيم الوثيقة لا يمكن أن تكون سالبة.");
        // An AnnualLimit of 0 skips this check. A limit of 0 with 500 consumed passes, while a
        // limit of 400 with 500 consumed fails.
        if (row.AnnualLimit > 0 && row.ConsumedAmount > row.AnnualLimit)
            return Result.Fail("VALIDATION", "المستهلك من الوثيقة يتجاوز الحد السنوي.");
        // Checked only when both dates exist. A ValidTo equal to ValidFrom is allowed.
        if (row.ValidFrom.HasValue && row.ValidTo.HasValue && row.ValidTo.Value < row.ValidFrom.Value)
            return Result.Fail("VALIDATION", "تاريخ نهاية الوثيقة قبل تاريخ بدايتها.");
        return !string.IsNullOrWhiteSpace(row.PolicyNumber) && row.PatientId != Guid.Empty && row.PayerId != Guid.Empty
            ? Result.Ok()
            : Result.Fail("VALIDATION", "رقم الوثيقة والمريض وجهة التأمين مطلوبون.");
    }

    /// <summary>
    /// Approval status defaults to Draft. Amounts must be non-negative, and a rejected approval
    /// needs a reason.
    /// </summary>
    public static Result NormalizeApproval(InsuranceApproval row)
    {
        row.Number = row.Number.Trim().ToUpperInvariant();
        row.ApprovalCode = Clean(row.ApprovalCode)?.ToUpperInvariant();
        row.RejectionReason = Clean(row.RejectionReason);
        row.Notes = Clean(row.Notes);
        row.Status = row.Status?.Trim().ToUpperInvariant() switch
        {
            "REQUESTED" => "Requested",
            "APPROVED" => "Approved",
            "PARTIALLYAPPROVED" or "PARTIALLY_APPROVED" => "PartiallyApproved",
            "REJECTED" => "Rejected",
            "EXPIRED" => "Expired",
            _ => "Draft"
        };
        if (row.RequestedAmount < 0 || row.ApprovedAmount < 0)
            return Result.Fail("VALIDATION", "قيم الموافقة لا يمكن أن تكون سالبة.");
        // The cap applies only when a positive amount was requested: requested 0 with approved 300
        // passes, while requested 200 with approved 300 fails.
        if (row.ApprovedAmount > row.RequestedAmount && row.RequestedAmount > 0)
            return Result.Fail("VALIDATION", "المبلغ المعتمد يتجاوز المبلغ المطلوب.");
        // RejectionReason was cleaned above, so a whitespace-only reason counts as missing.
        if (string.Equals(row.Status, "Rejected", StringComparison.Ordinal) && string.IsNullOrWhiteSpace(row.RejectionReason))
            return Result.Fail("VALIDATION", "سبب الرفض مطلوب عند رفض الموافقة.");
        return !string.IsNullOrWhiteSpace(row.Number) && row.PatientId != Guid.Empty && row.PolicyId != Guid.Empty
            ? Result.Ok()
            : Result.Fail("VALIDATION", "رقم الموافقة والمريض والوثيقة مطلوبون.");
    }

    /// <summary>
    /// A claim requires a number, a payer and a policy but no patient. Line quantities are coerced
    /// as on encounter lines, and any negative claimed, approved or rejected amount fails.
    /// </summary>
    public static Result NormalizeClaim(InsuranceClaim row)
    {
        row.Number = row.Number.Trim().ToUpperInvariant();
        row.RejectionReason = Clean(row.RejectionReason);
        row.Notes = Clean(row.Notes);
        row.Status = row.Status?.Trim().ToUpperInvariant() switch
        {
            "SUBMITTED" => "Submitted",
            "ACCEPTED" => "Accepted",
            "PARTIALLYSETTLED" or "PARTIALLY_SETTLED" => "PartiallySettled",
            "SETTLED" => "Settled",
            "REJECTED" => "Rejected",
            "RESUBMITTED" => "Resubmitted",
            _ => "Draft"
        };
        foreach (var line in row.Lines)
        {
            line.Description = line.Description.Trim();
            line.BillingCode = Clean(line.BillingCode)?.ToUpperInvariant();
            line.RejectionReason = Clean(line.RejectionReason);
            if (line.Quantity <= 0) line.Quantity = 1;
            if (line.ClaimedAmount < 0 || line.ApprovedAmount < 0 || line.RejectedAmount < 0)
                return Result.Fail("VALIDATION", "قيم بنود المطالبة لا يمكن أن تكون سالبة.");
        }
        // Only the claim header needs a reason when the status is Rejected. Line-level rejection
        // reasons are optional.
        if (string.Equals(row.Status, "Rejected", StringComparison.Ordinal) && string.IsNullOrWhiteSpace(row.RejectionReason))
            return Result.Fail("VALIDATION", "سبب الرفض مطلوب عند رفض المطالبة.");
        return !string.IsNullOrWhiteSpace(row.Number) && row.PayerId != Guid.Empty && row.PolicyId != Guid.Empty
            ? Result.Ok()
            : Result.Fail("VALIDATION", "رقم المطالبة وجهة التأمين والوثيقة مطلوبون.");
    }

    /// <summary>
    /// Each dispense line must name a drug and have a positive quantity and a non-negative price.
    /// Status defaults to Draft.
    /// </summary>
    public static Result NormalizeDispense(PharmacyDispense row)
    {
        row.Number = row.Number.Trim().ToUpperInvariant();
        row.Notes = Clean(row.Notes);
        row.Status = row.Status?.Trim().ToUpperInvariant() switch
        {
            "DISPENSED" => "Dispensed",
            "CANCELLED" or "CANCELED" => "Cancelled",
            _ => "Draft"
        };
        foreach (var line in row.Lines)
        {
            line.DrugName = line.DrugName.Trim();
            line.BatchCode = Clean(line.BatchCode)?.ToUpperInvariant();
            if (string.IsNullOrWhiteSpace(line.DrugName))
                return Result.Fail("VALIDATION", "اسم الدواء مطلوب في كل بند صرف.");
            if (line.Quantity <= 0 || line.UnitPrice < 0)
                return Result.Fail("VALIDATION", $"كمية أو سعر {line.DrugName} غير صحيح.");
        }
        return !string.IsNullOrWhiteSpace(row.Number) && row.PatientId != Guid.Empty
            ? Result.Ok()
            : Result.Fail("VALIDATION", "رقم الصرف والمريض مطلوبان.");
    }

    /// <summary>
    /// Movement defaults to Dispense, and quantities must be non-negative with at least one of them
    /// positive. A negative resulting balance fails with INTEGRITY, and every movement except
    /// Receipt needs a witness.
    /// </summary>
    public static Result NormalizeNarcoticEntry(NarcoticRegisterEntry row)
    {
        row.RegisterNumber = row.RegisterNumber.Trim().ToUpperInvariant();
        row.BatchCode = Clean(row.BatchCode)?.ToUpperInvariant();
        row.WitnessName = Clean(row.WitnessName);
        row.Notes = Clean(row.Notes);
        row.Movement = row.Movement?.Trim().ToUpperInvariant() switch
        {
            "RECEIPT" => "Receipt",
            "WASTAGE" => "Wastage",
            "RETURN" => "Return",
            _ => "Dispense"
        };
        if (row.QuantityIn < 0 || row.QuantityOut < 0)
            return Result.Fail("VALIDATION", "كميات سجل المخدرات لا يمكن أن تكون سالبة.");
        // The previous check has already ruled out negative quantities, so this rejects only an
        // entry where both quantities are zero.
        if (row.QuantityIn <= 0 && row.QuantityOut <= 0)
            return Result.Fail("VALIDATION", "قيد سجل المخدرات يتطلب كمية وارد أو منصرف.");
        // BalanceAfter is checked as supplied and is not recomputed from the quantities here.
        if (row.BalanceAfter < 0)
            return Result.Fail("INTEGRITY", "رصيد سجل المخدرات لا يمكن أن يكون سالباً.");
        // Every movement other than Receipt needs a witness, so Wastage, Return and the default
        // Dispense all fail without one.
        if (!string.Equals(row.Movement, "Receipt", StringComparison.Ordinal)
            && string.IsNullOrWhiteSpace(row.WitnessName))
            return Result.Fail("VALIDATION", "اسم الشاهد مطلوب في حركات صرف وإتلاف المخدرات.");
        return !string.IsNullOrWhiteSpace(row.RegisterNumber) && row.ProductId != Guid.Empty
            ? Result.Ok()
            : Result.Fail("VALIDATION", "رقم السجل والصنف مطلوبان.");
    }

    /// <summary>
    /// Allergy severity defaults to High for null, blank or unrecognized text. Only LOW, MEDIUM or
    /// MED give a lower severity.
    /// </summary>
    public static Result NormalizePatientAllergy(PatientAllergy row)
    {
        row.Substance = row.Substance.Trim();
        row.Reaction = Clean(row.Reaction);
        row.Notes = Clean(row.Notes);
        row.Severity = row.Severity?.Trim().ToUpperInvariant() switch
        {
            "LOW" => "Low",
            "MEDIUM" or "MED" => "Medium",
            _ => "High"
        };
        return !string.IsNullOrWhiteSpace(row.Substance) && row.PatientId != Guid.Empty
            ? Result.Ok()
            : Result.Fail("VALIDATION", "المادة المسببة للحساسية والمريض مطلوبان.");
    }

    /// <summary>
    /// Recall lines only have their codes cleaned and upper-cased; no line field is required.
    /// </summary>
    public static Result NormalizeRecall(PharmacyRecall row)
    {
        row.NoticeNumber = row.NoticeNumber.Trim().ToUpperInvariant();
        row.Title = row.Title.Trim();
        row.Source = Clean(row.Source);
        row.Notes = Clean(row.Notes);
        row.Status = row.Status?.Trim().ToUpperInvariant() switch
        {
            "ACTIVE" => "Active",
            "CLOSED" => "Closed",
            _ => "Draft"
        };
        foreach (var line in row.Lines)
        {
            line.ProductCode = Clean(line.ProductCode)?.ToUpperInvariant();
            line.BatchCode = Clean(line.BatchCode)?.ToUpperInvariant();
        }
        // Header fields are checked before the line count, so a recall with no title reports that
        // failure first, even when it has no lines.
        if (string.IsNullOrWhiteSpace(row.NoticeNumber) || string.IsNullOrWhiteSpace(row.Title))
            return Result.Fail("VALIDATION", "رقم الإشعار وعنوان السحب مطلوبان.");
        return row.Lines.Count > 0
            ? Result.Ok()
            : Result.Fail("VALIDATION", "أضف صنفاً أو تشغيلة واحدة على الأقل للسحب.");
    }
}
