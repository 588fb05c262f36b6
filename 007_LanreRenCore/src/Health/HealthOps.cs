/*
 * Pure calculations and rule checks over the health entities: BMI and lab-result flags, insurance
 * coverage splitting, appointment and encounter checks, building and settling claims, and pharmacy
 * dispensing. Validators return Result.Ok, or Result.Fail with a VALIDATION, CONFLICT or WORKFLOW
 * code and an Arabic message for the first failed rule. The other methods write computed amounts
 * straight onto the entities passed in. ApplyEncounterTotals, which calls Split for each line,
 * must run before ValidateApprovalRequirement and BuildClaim, because both read the shares it
 * writes. Dispensing runs ValidateDispense, then ApplyDispenseTotals and
 * ApplyDispenseToPrescription.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Health;

/// <summary>
/// Deterministic health logic: BMI + clinical flags, coverage/copay/deductible
/// arithmetic, appointment conflict detection, prescription validity rules,
/// claim lifecycle guards and pharmacy expiry logic.
///
/// Everything here is a pure function over entities (or primitives) so
/// it is unit-testable without a database and reusable from the API.
/// </summary>
public static class HealthOps
{
    /// <summary>
    /// Rounds to 2 places with halves away from zero: 2.345 → 2.35 and −2.345 → −2.35. Default
    /// banker's rounding would give 2.34.
    /// </summary>
    private static decimal R(decimal value) => decimal.Round(value, 2, MidpointRounding.AwayFromZero);

    // ───────────── Clinical metrics ─────────────

    public static decimal ComputeBmi(decimal weightKg, decimal heightCm)
    {
        // A non-positive weight or height returns 0, which ClassifyBmi maps to Unknown, instead of
        // dividing by zero.
        if (weightKg <= 0 || heightCm <= 0) return 0m;
        var heightM = heightCm / 100m;
        // Example: 70 kg and 175 cm give 70 / 1.75² = 22.857… → 22.86, which is Normal.
        return R(weightKg / (heightM * heightM));
    }

    /// <summary>
    /// Each band includes its lower edge: 18.5 is Normal, 25 is Overweight and 30 is Obese.
    /// </summary>
    public static string ClassifyBmi(decimal bmi) => bmi switch
    {
        <= 0 => "Unknown",
        < 18.5m => "Underweight",
        < 25m => "Normal",
        < 30m => "Overweight",
        _ => "Obese"
    };

    /// <summary>
    /// With a range of 3.5–5.0, values below 1.75 or above 7.5 are Critical.
    /// </summary>
    public const decimal CriticalLowFactor = 0.5m;  // < 50% of low limit
    public const decimal CriticalHighFactor = 1.5m; // > 150% of high limit

    /// <summary>Low / Normal / High / Critical flag for one result vs its reference range.</summary>
    public static string FlagResult(decimal value, decimal low, decimal high)
    {
        // A non-positive bound counts as absent: with both absent the result is Normal, and a
        // range with only a high bound checks only the upper side.
        if (low <= 0 && high <= 0) return "Normal";
        // Critical is tested before High/Low so that a far-out value is not reported as merely
        // High. With 3.5–5.0: 8 → Critical, 6 → High, 3 → Low, 1.5 → Critical.
        if (high > 0 && value > high * CriticalHighFactor) return "Critical";
        if (low > 0 && value < low * CriticalLowFactor) return "Critical";
        if (high > 0 && value > high) return "High";
        if (low > 0 && value < low) return "Low";
        return "Normal";
    }

    // ───────────── Policy eligibility & coverage splitting ─────────────

    public static bool IsPolicyActive(InsurancePolicy policy, DateTimeOffset asOf)
    {
        // A null policy, or any status other than Active (case-insensitive), is not eligible.
        if (policy is null || !string.Equals(policy.Status, "Active", StringComparison.OrdinalIgnoreCase))
            return false;
        // The bounds are inclusive: asOf equal to ValidFrom or ValidTo is still active.
        if (policy.ValidFrom is { } from && asOf < from) return false;
        if (policy.ValidTo is { } to && asOf > to) return false;
        return true;
    }

    public static bool IsCategoryExcluded(InsurancePolicy policy, string? category)
    {
        // A blank exclusion list or a blank category means nothing is excluded.
        if (string.IsNullOrWhiteSpace(policy.ExcludedCategories) || string.IsNullOrWhiteSpace(category))
            return false;
        // Only whole entries match, so an entry "Lab" does not exclude category "Labs".
        return policy.ExcludedCategories
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Any(c => string.Equals(c, category, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Splits one line's gross amount into payer share / patient share:
    /// discounts → deductible → coverage % → fixed + percentage copay
    /// → annual limit cap.
    /// </summary>
    public static CoverageSplit Split(InsurancePolicy? policy, string? category, decimal gross,
        decimal discountPercent, bool insurable, DateTimeOffset asOf,
        decimal remainingLimitOverride = -1m, decimal approvedAmount = -1m)
    {
        // A negative gross becomes 0 and the discount percent is clamped to 0–100. Worked example:
        // gross 1000 at 10% → discount 100, after discount 900.
        gross = R(Math.Max(0m, gross));
        var discount = R(gross * Math.Clamp(discountPercent, 0, 100) / 100m);
        var afterDiscount = R(gross - discount);

        // Each early return gives payer 0, coverage 0, IsCovered false and the full after-discount
        // amount to the patient. Insurability is tested first, so its reason wins even when no
        // policy exists.
        if (!insurable)
            return new CoverageSplit(gross, discount, 0, 0, afterDiscount, false, "ServiceNotInsurable");

        if (policy is null)
            return new CoverageSplit(gross, discount, 0, 0, afterDiscount, false, "NoActivePolicy");
        if (!IsPolicyActive(policy, asOf))
            return new CoverageSplit(gross, discount, 0, 0, afterDiscount, false, "NoActivePolicy");
        if (IsCategoryExcluded(policy, category))
            return new CoverageSplit(gross, discount, 0, 0, afterDiscount, false, "CategoryExcluded");

        // Deductible is consumed by the first claimable amount in the period.
        var deductibleLeft = Math.Max(0m, policy.Deductible - policy.DeductibleConsumed);
        // Example continued: a deductible of 200 with 50 consumed leaves 150, so claimable = 900 −
        // 150 = 750.
        var claimable = R(Math.Max(0m, afterDiscount - deductibleLeft));

        var coveragePercent = Math.Clamp(policy.CoveragePercent, 0, 100);
        // At 80% coverage the payer share is 750 × 0.8 = 600.
        var payer = R(claimable * coveragePercent / 100m);
        // A fixed copay of 20 plus 10% of 750 gives 95, so the payer share becomes 505; it is
        // floored at 0 when the copay exceeds it.
        var copay = R(policy.CopayFixed + claimable * Math.Clamp(policy.CopayPercent, 0, 100) / 100m);
        payer = R(Math.Max(0m, payer - copay));

        // Annual limit cap on the remaining amount: zero remaining means
        // exhausted, a policy without a limit is uncapped.
        var remaining = remainingLimitOverride >= 0
            ? remainingLimitOverride
            : policy.AnnualLimit <= 0 ? decimal.MaxValue : Math.Max(0m, policy.AnnualLimit - policy.ConsumedAmount);
        // With 400 left on the limit, the payer share drops to 400. The override default of −1
        // means the limit is read from the policy, and 0 means exhausted, giving payer 0.
        if (payer > remaining) payer = R(remaining);

        // Clinical approval is the highest-priority gate.
        if (approvedAmount >= 0 && payer > approvedAmount) payer = R(approvedAmount);

        // The patient absorbs the deductible, copay and every cap: 900 − 400 = 500. An
        // approvedAmount of −1 means no approval cap; any other value is applied after the limit
        // cap.
        var patient = R(afterDiscount - payer);
        // A valid policy can still yield ZeroPayerShare, for instance when the deductible or copay
        // uses up the whole claimable amount.
        var reason = payer <= 0 ? "ZeroPayerShare" : null;
        return new CoverageSplit(gross, discount, coveragePercent, payer, patient, payer > 0, reason);
    }

    /// <summary>Recomputes every line + header total for an encounter.</summary>
    public static EncounterTotals ApplyEncounterTotals(HealthEncounter encounter,
        InsurancePolicy? policy, IReadOnlyDictionary<Guid, decimal>? approvals = null)
    {
        // Also writes the encounter's BMI as a side effect.
        encounter.Bmi = ComputeBmi(encounter.WeightKg, encounter.HeightCm);
        // An unset StartedAt makes eligibility be checked against the current UTC time.
        var asOf = encounter.StartedAt == default ? DateTimeOffset.UtcNow : encounter.StartedAt;

        // Annual limit is shared across the encounter's lines.
        var remaining = policy is null || policy.AnnualLimit <= 0
            ? decimal.MaxValue
            : Math.Max(0m, policy.AnnualLimit - policy.ConsumedAmount);

        decimal totalGross = 0, totalDiscount = 0, totalPayer = 0, totalPatient = 0, totalVat = 0;

        // The remaining limit is spent in list order, so earlier lines use it first. With 500 left
        // and payer shares of 300 and 400, the second line is capped at 200.
        foreach (var line in encounter.Lines)
        {
            // The quantity fix is written back to the line itself.
            line.Quantity = line.Quantity <= 0 ? 1m : line.Quantity;
            var gross = R(line.Quantity * Math.Max(0m, line.UnitPrice));
            var approved = -1m;
            // An approval amount is used only when a dictionary is given and it holds the line's
            // ApprovalId; otherwise −1 means no cap.
            if (approvals is not null && line.ApprovalId is { } aid && approvals.TryGetValue(aid, out var a))
                approved = a;

            // The decimal.MaxValue sentinel becomes Split's −1, which reads the policy; for a
            // missing or unlimited policy that is uncapped as well.
            var remainingForLine = remaining == decimal.MaxValue ? -1m : remaining;
            var result = Split(policy, line.Category, gross, line.DiscountPercent,
                line.IsInsurable, asOf, remainingForLine, approved);

            // Every pricing field on the line is overwritten, so manual edits to these outputs do
            // not survive a recompute.
            line.GrossAmount = result.Gross;
            line.DiscountAmount = result.Discount;
            line.CoveragePercent = result.CoveragePercent;
            line.PayerShare = result.PayerShare;
            line.PatientShare = result.PatientShare;
            line.IsCovered = result.IsCovered;
            line.ExclusionReason = result.ExclusionReason;

            var afterDiscount = R(result.Gross - result.Discount);
            // VAT is charged on the after-discount amount, not on the patient's share alone.
            line.VatAmount = R(afterDiscount * Math.Clamp(line.VatPercent, 0, 100) / 100m);
            line.NetAmount = R(afterDiscount + line.VatAmount);

            // Only the payer share reduces the shared limit.
            if (remaining != decimal.MaxValue) remaining = Math.Max(0m, remaining - result.PayerShare);

            totalGross += result.Gross;
            totalDiscount += result.Discount;
            totalPayer += result.PayerShare;
            totalPatient += result.PatientShare;
            totalVat += line.VatAmount;
        }

        encounter.GrossAmount = R(totalGross);
        encounter.DiscountAmount = R(totalDiscount);
        encounter.PayerShare = R(totalPayer);
        encounter.PatientShare = R(totalPatient);
        encounter.VatAmount = R(totalVat);
        // Net is gross − discount + VAT at header level, independent of who pays.
        encounter.NetAmount = R(totalGross - totalDiscount + totalVat);

        return new EncounterTotals(encounter.GrossAmount, encounter.DiscountAmount,
            encounter.PayerShare, encounter.PatientShare, encounter.VatAmount, encounter.NetAmount);
    }

    // ───────────── Appointments ─────────────

    public static bool Overlaps(DateTimeOffset startA, DateTimeOffset endA, DateTimeOffset startB, DateTimeOffset endB)
        => startA < endB && startB < endA;

    /// <summary>
    /// Detects booking conflicts:
    /// back-to-back (end == next start) is NOT a conflict; overbooked
    /// appointments are skipped.
    /// </summary>
    public static Result ValidateAppointmentSlot(HealthAppointment appointment,
        IEnumerable<HealthAppointment> sameDayForPractitioner)
    {
        // Guid.Empty stands for an unset patient or practitioner.
        if (appointment.PatientId == Guid.Empty || appointment.PractitionerId == Guid.Empty)
            return Result.Fail("VALIDATION", "الموعد يتطلب مريضاً وطبيباً.");
        // A zero-length slot is rejected along with an inverted one.
        if (appointment.EndAt <= appointment.StartAt)
            return Result.Fail("VALIDATION", "نهاية الموعد يجب أن تكون بعد بدايته.");

        // An overbookable appointment skips the conflict scan entirely.
        if (appointment.AllowOverbook) return Result.Ok();

        // Skips the appointment itself by Id, so re-saving it does not conflict, and also skips
        // other practitioners, overbooked slots and Cancelled/NoShow/Rescheduled ones. For
        // 09:00–09:30 against 09:30–10:00, 09:30 < 09:30 is false, so there is no conflict. Only
        // the first conflict is reported.
        var conflict = sameDayForPractitioner.FirstOrDefault(a =>
            a.Id != appointment.Id
            && a.PractitionerId == appointment.PractitionerId
            && !a.AllowOverbook
            && !string.Equals(a.Status, "Cancelled", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(a.Status, "NoShow", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(a.Status, "Rescheduled", StringComparison.OrdinalIgnoreCase)
            && Overlaps(appointment.StartAt, appointment.EndAt, a.StartAt, a.EndAt));

        return conflict is null
            ? Result.Ok()
            : Result.Fail("CONFLICT", $"الطبيب لديه موعد متعارض رقم {conflict.Number}.");
    }

    /// <summary>
    /// Both statuses go through the same canonical form before comparing; staying on the same
    /// status is always allowed.
    /// </summary>
    public static Result ValidateAppointmentTransition(string? current, string next)
    {
        var from = HealthRules.CanonicalAppointmentStatus(current);
        var to = HealthRules.CanonicalAppointmentStatus(next);
        if (string.Equals(from, to, StringComparison.Ordinal))
            return Result.Ok();

        // A status that is not a key here, such as Completed or Cancelled, has no outgoing move,
        // and InProgress can only go to Completed.
        string[] allowed = from switch
        {
            "Draft" => ["Scheduled", "Cancelled"],
            "Scheduled" => ["Confirmed", "Arrived", "CheckedIn", "Cancelled", "NoShow", "Rescheduled"],
            "Confirmed" => ["Arrived", "CheckedIn", "Cancelled", "NoShow", "Rescheduled"],
            "Arrived" => ["CheckedIn", "Cancelled"],
            "CheckedIn" => ["Waiting", "InProgress", "Cancelled"],
            "Waiting" => ["InProgress", "Cancelled"],
            "InProgress" => ["Completed"],
            _ => []
        };
        return Array.Exists(allowed, x => string.Equals(x, to, StringComparison.Ordinal))
            ? Result.Ok()
            : Result.Fail("WORKFLOW", $"انتقال غير مسموح من {from} إلى {to}.");
    }

    // ───────────── Encounter / claims state machine ─────────────

    public static Result ValidateEncounterClosing(HealthEncounter encounter)
    {
        // The checks run in order: lines, then a diagnosis text or codes, then a non-negative net,
        // and the first failure is returned.
        if (encounter.Lines.Count == 0)
            return Result.Fail("VALIDATION", "لا يمكن إقفال زيارة بدون خدمات.");
        if (string.IsNullOrWhiteSpace(encounter.Diagnosis) && string.IsNullOrWhiteSpace(encounter.DiagnosisCodes))
            return Result.Fail("VALIDATION", "التشخيص مطلوب قبل إقفال الزيارة.");
        if (encounter.NetAmount < 0)
            return Result.Fail("VALIDATION", "صافي الزيارة لا يمكن أن يكون سالباً.");
        return Result.Ok();
    }

    /// <summary>Gate: encounters beyond the approval threshold need a pre-approval.</summary>
    public static Result ValidateApprovalRequirement(HealthEncounter encounter, InsurancePolicy? policy,
        IReadOnlyCollection<Guid> servicesRequiringApproval)
    {
        // Without a policy, or with an empty service list, the method returns Ok at once; an empty
        // list also skips the threshold check below.
        if (policy is null || servicesRequiringApproval.Count == 0) return Result.Ok();

        // Uncovered lines, and lines without a ServiceId, never need an approval.
        var unapproved = encounter.Lines.FirstOrDefault(l =>
            l.ServiceId is { } sid && servicesRequiringApproval.Contains(sid) && l.IsCovered && l.ApprovalId is null);
        if (unapproved is not null)
            return Result.Fail("WORKFLOW",
                $"الخدمة \"{unapproved.Description}\" تتطلب موافقة مسبقة من جهة التأمين.");

        // Reads encounter.PayerShare, so ApplyEncounterTotals must run first. An approval on any
        // single line exempts the whole encounter from the threshold.
        if (policy.ApprovalThreshold > 0 && encounter.PayerShare > policy.ApprovalThreshold
            && encounter.Lines.All(l => l.ApprovalId is null))
        {
            return Result.Fail("WORKFLOW", "قيمة تحمل جهة التأمين تتجاوز حد الموافقة المسبقة.");
        }
        return Result.Ok();
    }

    // ───────────── Claims ─────────────

    public static InsuranceClaim BuildClaim(HealthEncounter encounter, InsurancePolicy policy, string number, DateTimeOffset now)
    {
        // The claim starts as Draft with a fresh Id, and a missing encounter branch becomes
        // Guid.Empty.
        var claim = new InsuranceClaim
        {
            Id = Guid.NewGuid(),
            TenantId = encounter.TenantId,
            CompanyId = encounter.CompanyId,
            BranchId = encounter.BranchId ?? Guid.Empty,
            PayerId = policy.PayerId,
            PolicyId = policy.Id,
            PatientId = encounter.PatientId,
            EncounterId = encounter.Id,
            InvoiceId = encounter.InvoiceId,
            Number = number,
            Status = "Draft",
            ServiceDate = encounter.StartedAt,
            CreatedAt = now,
            UpdatedAt = now
        };

        // Only covered lines with a positive payer share become claim lines; excluded or fully
        // patient-paid lines are left out.
        foreach (var line in encounter.Lines.Where(l => l.IsCovered && l.PayerShare > 0))
        {
            claim.Lines.Add(new InsuranceClaimLine
            {
                Id = Guid.NewGuid(),
                ClaimId = claim.Id,
                EncounterLineId = line.Id,
                BillingCode = line.BillingCode ?? line.Code,
                Description = line.Description,
                Quantity = line.Quantity,
                GrossAmount = line.GrossAmount,
                ClaimedAmount = line.PayerShare
            });
        }

        // Header totals come from the claim lines, and then the patient share and discount are
        // taken from the whole encounter.
        ApplyClaimTotals(claim);
        claim.PatientShare = R(encounter.PatientShare);
        claim.DiscountAmount = R(encounter.DiscountAmount);
        return claim;
    }

    public static void ApplyClaimTotals(InsuranceClaim claim)
    {
        // All four totals are rewritten, so on a fresh claim the approved and rejected amounts
        // come out as 0.
        claim.GrossAmount = R(claim.Lines.Sum(l => l.GrossAmount));
        claim.ClaimedAmount = R(claim.Lines.Sum(l => l.ClaimedAmount));
        claim.ApprovedAmount = R(claim.Lines.Sum(l => l.ApprovedAmount));
        claim.RejectedAmount = R(claim.Lines.Sum(l => l.RejectedAmount));
    }

    /// <summary>Submission guard: grace window started by service date.</summary>
    public static Result ValidateClaimSubmission(InsuranceClaim claim, InsurancePayer payer, DateTimeOffset now)
    {
        // A claim with no lines, or with a claimed total of 0 or less, cannot be submitted.
        if (claim.Lines.Count == 0 || claim.ClaimedAmount <= 0)
            return Result.Fail("VALIDATION", "لا توجد بنود مطالبة قابلة للتقديم.");
        // Days are counted with fractions and compared strictly: with 30 grace days, 30.5 days
        // after the service date fails. A null ServiceDate skips this check.
        if (claim.ServiceDate is { } serviceDate && payer.ClaimGraceDays > 0
            && (now - serviceDate).TotalDays > payer.ClaimGraceDays)
        {
            return Result.Fail("WORKFLOW", $"تجاوزت المطالبة مهلة التقديم ({payer.ClaimGraceDays} يوماً) لدى جهة التأمين.");
        }
        return Result.Ok();
    }

    public static Result SettleClaim(InsuranceClaim claim, decimal approved, decimal rejected, string? reason, DateTimeOffset now)
    {
        // Negative amounts are refused before anything on the claim changes.
        if (approved < 0 || rejected < 0)
            return Result.Fail("VALIDATION", "قيم السداد والرفض لا يمكن أن تكون سالبة.");
        // Compared after rounding: a 500 claim settled with 300 approved and 250 rejected fails.
        if (R(approved + rejected) > R(claim.ClaimedAmount))
            return Result.Fail("VALIDATION", "مجموع المعتمد والمرفوض يتجاوز قيمة المطالبة.");

        claim.ApprovedAmount = R(approved);
        claim.RejectedAmount = R(rejected);
        claim.SettledAmount = R(approved);
        claim.RejectionReason = string.IsNullOrWhiteSpace(reason) ? null : reason.Trim();
        claim.SettledAt = now;
        // Approved 0 → Rejected. Approved 300 of 500 → PartiallySettled, with or without a
        // rejected amount. Approved 500 with 0 rejected → Settled.
        claim.Status = approved <= 0 ? "Rejected"
            : R(approved + rejected) < R(claim.ClaimedAmount) || rejected > 0 ? "PartiallySettled"
            : "Settled";
        claim.UpdatedAt = now;
        return Result.Ok();
    }

    /// <summary>Age of a claim in days, clamped at zero.</summary>
    public static int ClaimAgeDays(InsuranceClaim claim, DateTimeOffset now)
    {
        // The age is taken from the first date present, truncated to whole days, with future dates
        // clamped to 0.
        var basis = claim.SubmittedAt ?? claim.ServiceDate ?? claim.CreatedAt;
        return Math.Max(0, (int)(now - basis).TotalDays);
    }

    // ───────────── Pharmacy ─────────────

    public static Result ValidateDispense(HealthPrescription prescription, PharmacyDispense dispense, DateTimeOffset now)
    {
        // Prescription checks run before any line check, and the first failure is returned.
        if (string.Equals(prescription.Status, "Cancelled", StringComparison.OrdinalIgnoreCase))
            return Result.Fail("WORKFLOW", "لا يمكن الصرف مقابل وصفة ملغاة.");
        if (string.Equals(prescription.Status, "Draft", StringComparison.OrdinalIgnoreCase))
            return Result.Fail("WORKFLOW", "الوصفة لم تُصدر بعد.");
        if (prescription.ValidUntil is { } validUntil && now > validUntil)
            return Result.Fail("WORKFLOW", "انتهت صلاحية الوصفة الطبية.");
        if (dispense.Lines.Count == 0)
            return Result.Fail("VALIDATION", "لا توجد أصناف للصرف.");

        foreach (var line in dispense.Lines)
        {
            if (line.Quantity <= 0)
                return Result.Fail("VALIDATION", "كمية الصرف يجب أن تكون أكبر من صفر.");
            if (line.ExpiryDate is { } expiry && expiry <= now)
                return Result.Fail("VALIDATION", $"التشغيلة {line.BatchCode} منتهية الصلاحية.");

            if (line.PrescriptionLineId is { } lineId)
            {
                // A dispense line naming a prescription line that is not on this prescription is
                // refused.
                var rxLine = prescription.Lines.FirstOrDefault(l => l.Id == lineId);
                if (rxLine is null)
                    return Result.Fail("VALIDATION", "بند الصرف لا ينتمي إلى هذه الوصفة.");
                var remaining = rxLine.Quantity - rxLine.DispensedQuantity;
                // Sums every dispense line aimed at the same prescription line, so splitting one
                // request across several lines cannot exceed the remaining quantity.
                var requested = dispense.Lines.Where(l => l.PrescriptionLineId == lineId).Sum(l => l.Quantity);
                if (requested > remaining)
                    return Result.Fail("VALIDATION", $"الكمية المصروفة من {rxLine.DrugName} تتجاوز المتبقي في الوصفة ({remaining}).");
                if (rxLine.IsControlled && string.IsNullOrWhiteSpace(line.BatchCode))
                    return Result.Fail("VALIDATION", "صرف الأدوية المخدرة يتطلب رقم تشغيلة.");
            }
        }
        return Result.Ok();
    }

    public static void ApplyDispenseToPrescription(HealthPrescription prescription, PharmacyDispense dispense)
    {
        // Adds quantities without re-checking them, so ValidateDispense should pass first.
        foreach (var line in dispense.Lines)
        {
            if (line.PrescriptionLineId is not { } lineId) continue;
            var rxLine = prescription.Lines.FirstOrDefault(l => l.Id == lineId);
            if (rxLine is not null)
                rxLine.DispensedQuantity = R(rxLine.DispensedQuantity + line.Quantity);
        }

        // A prescription with no lines is never marked Dispensed, and Status is left unchanged
        // when nothing has been dispensed.
        var fullyDispensed = prescription.Lines.Count > 0
            && prescription.Lines.All(l => l.DispensedQuantity >= l.Quantity);
        var partial = prescription.Lines.Any(l => l.DispensedQuantity > 0);
        prescription.Status = fullyDispensed ? "Dispensed" : partial ? "PartiallyDispensed" : prescription.Status;
    }

    public static void ApplyDispenseTotals(PharmacyDispense dispense, decimal coveragePercent)
    {
        foreach (var line in dispense.Lines)
            line.Amount = R(Math.Max(0, line.Quantity) * Math.Max(0, line.UnitPrice));

        dispense.GrossAmount = R(dispense.Lines.Sum(l => l.Amount));
        // Example: gross 150 at 80% → payer 120, patient 30; the percent is clamped to 0–100.
        dispense.PayerShare = R(dispense.GrossAmount * Math.Clamp(coveragePercent, 0, 100) / 100m);
        dispense.PatientShare = R(dispense.GrossAmount - dispense.PayerShare);
    }

    /// <summary>
    /// Already-expired or null dates are not near expiry, and the threshold is inclusive: an expiry
    /// exactly 30 days ahead with a 30-day threshold counts.
    /// </summary>
    public static bool IsNearExpiry(DateTimeOffset? expiry, DateTimeOffset now, int thresholdDays)
        => expiry is { } e && e > now && (e - now).TotalDays <= thresholdDays;

    /// <summary>
    /// Expiry at exactly now counts as expired, the same boundary ValidateDispense uses.
    /// </summary>
    public static bool IsExpired(DateTimeOffset? expiry, DateTimeOffset now) => expiry is { } e && e <= now;

    // ───────────── Commissions ─────────────

    public static decimal CommissionFor(HealthPractitioner practitioner, decimal netRevenue)
        => R(Math.Max(0m, netRevenue) * Math.Clamp(practitioner.CommissionPercent, 0, 100) / 100m);
}
