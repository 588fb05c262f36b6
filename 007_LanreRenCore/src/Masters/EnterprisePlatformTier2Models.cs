/*
 * Normalizes and validates HR, payroll and project records in place, then reports the outcome as a
 * Result: text is trimmed, blank optional text becomes null, codes are upper-cased, currency and
 * country get defaults, and free-form status or type strings are mapped to fixed canonical names.
 * For progress certificates, EnterpriseOpsExtendedRules uses the Ipc helper classes for canonical
 * type, status and method names, and derives direction from the type. IpcDeductionRules computes
 * tax and net payable from itemized deduction rows or from a single legacy figure. IpcStatuses
 * encodes the allowed certificate status transitions, GuaranteeRules validates guarantees and
 * turns active ones near or past expiry into alerts, and IpcContractTerms picks value, retention
 * and advance from a party or the project.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Masters;

/// <summary>
/// The hand-written normalizers here change the passed row before validating it, so a row that
/// fails still carries the trimmed, upper-cased and defaulted values. Required strings such as
/// Number are trimmed without a null guard, so they must be non-null on entry.
/// </summary>
public static class EnterpriseOpsExtendedRules
{
    public static Result NormalizeOffer(JobOffer row)
    {
        row.Number = row.Number.Trim();
        row.Currency = string.IsNullOrWhiteSpace(row.Currency) ? "SAR" : row.Currency.Trim().ToUpperInvariant();
        row.Notes = string.IsNullOrWhiteSpace(row.Notes) ? null : row.Notes.Trim();
        // Status is matched case-insensitively after trimming, so " sent " becomes "Sent"; null
        // and any unlisted value become "Draft".
        row.Status = row.Status?.Trim().ToUpperInvariant() switch
        {
            "SENT" => "Sent",
            "ACCEPTED" => "Accepted",
            "REJECTED" => "Rejected",
            _ => "Draft",
        };
        // Salary is checked before the required fields, so a row with a negative salary and a
        // blank number reports only the salary error.
        if (row.Salary < 0)
            return Result.Fail("VALIDATION", "Offer salary cannot be negative.");
        return !string.IsNullOrWhiteSpace(row.Number) && row.ApplicationId != Guid.Empty
            ? Result.Ok()
            : Result.Fail("VALIDATION", "Offer number and application are required.");
    }

    public static Result NormalizeReview(PerformanceReview row)
    {
        row.Number = row.Number.Trim();
        row.PeriodCode = row.PeriodCode.Trim().ToUpperInvariant();
        row.Goals = string.IsNullOrWhiteSpace(row.Goals) ? null : row.Goals.Trim();
        row.Notes = string.IsNullOrWhiteSpace(row.Notes) ? null : row.Notes.Trim();
        row.Status = row.Status?.Trim().ToUpperInvariant() switch
        {
            "SUBMITTED" => "Submitted",
            "FINAL" => "Final",
            _ => "Draft",
        };
        // Any one of the three scores being negative fails the row; no upper bound is enforced
        // here.
        if (row.SelfScore < 0 || row.ManagerScore < 0 || row.FinalScore < 0)
            return Result.Fail("VALIDATION", "Review scores cannot be negative.");
        return !string.IsNullOrWhiteSpace(row.Number) && !string.IsNullOrWhiteSpace(row.PeriodCode) && row.EmployeeId != Guid.Empty
            ? Result.Ok()
            : Result.Fail("VALIDATION", "Review number, period, and employee are required.");
    }

    public static Result NormalizeSlip(PayrollSlip row)
    {
        row.Number = row.Number.Trim();
        row.PeriodCode = row.PeriodCode.Trim().ToUpperInvariant();
        row.Currency = string.IsNullOrWhiteSpace(row.Currency) ? "SAR" : row.Currency.Trim().ToUpperInvariant();
        row.CountryCode = string.IsNullOrWhiteSpace(row.CountryCode) ? "SA" : row.CountryCode.Trim().ToUpperInvariant();
        row.Notes = string.IsNullOrWhiteSpace(row.Notes) ? null : row.Notes.Trim();
        // Only "POSTED", in any casing, maps to Posted; everything else, null included, becomes
        // Draft.
        row.Status = row.Status?.Trim().ToUpperInvariant() == "POSTED" ? "Posted" : "Draft";
        if (row.ApplyStatutory)
        {
            // The statutory path hands net pay to the engine and passes whether Deductions is zero
            // or negative as the second argument. A failed engine result is returned as is, and
            // the required-field checks below are skipped.
            var stat = Payroll.StatutoryPayrollEngine.Apply(row, row.Deductions <= 0);
            if (!stat.IsSuccess) return stat;
        }
        else
        {
            // For example, basic 5000 plus allowances 1000 minus deductions 7000 gives −1000,
            // which the negative check below then rejects.
            row.NetPay = row.BasicSalary + row.Allowances - row.Deductions;
            // An engine label already on the row is kept; only a null CalcEngine becomes "MANUAL".
            row.CalcEngine ??= "MANUAL";
        }
        // This check runs after either branch, so it also guards the net pay produced by the
        // statutory engine.
        if (row.NetPay < 0)
            return Result.Fail("VALIDATION", "Payroll net pay cannot be negative.");
        return !string.IsNullOrWhiteSpace(row.Number) && !string.IsNullOrWhiteSpace(row.PeriodCode) && row.EmployeeId != Guid.Empty
            ? Result.Ok()
            : Result.Fail("VALIDATION", "Slip number, period, and employee are required.");
    }

    public static Result NormalizeChangeOrder(ProjectChangeOrder row)
    {
        row.Number = row.Number.Trim();
        row.Title = row.Title.Trim();
        row.Notes = string.IsNullOrWhiteSpace(row.Notes) ? null : row.Notes.Trim();
        row.Status = row.Status?.Trim().ToUpperInvariant() switch
        {
            "APPROVED" => "Approved",
            "REJECTED" => "Rejected",
            _ => "Draft",
        };
        return !string.IsNullOrWhiteSpace(row.Number) && !string.IsNullOrWhiteSpace(row.Title) && row.ProjectId != Guid.Empty
            ? Result.Ok()
            : Result.Fail("VALIDATION", "Change order number, title, and project are required.");
    }

    /// <summary>
    /// Forwards to CommitmentRules without adding checks of its own.
    /// </summary>
    public static Result NormalizeCommitment(ProjectCommitment row) => CommitmentRules.Normalize(row);

    /// <summary>
    /// Forwards to CustodyRules without adding checks of its own.
    /// </summary>
    public static Result NormalizeCustody(ProjectCustody row) => CustodyRules.Normalize(row);

    public static Result NormalizeProgressCertificate(ProjectProgressCertificate row)
    {
        row.Number = row.Number.Trim();
        row.Notes = string.IsNullOrWhiteSpace(row.Notes) ? null : row.Notes.Trim();
        // Type, status and method go through the Ipc helpers below, so unknown inputs fall back to
        // Interim, Draft and Weighted respectively.
        row.CertificateType = IpcTypes.Canonical(row.CertificateType);
        row.Status = IpcStatuses.Canonical(row.Status);
        row.ProgressMethod = IpcProgressMethods.Canonical(row.ProgressMethod);
        // Direction is recomputed from the canonical type on every call, overwriting any earlier
        // value: Subcontract and Supply give "Purchase", and every other type gives "Sales".
        row.Direction = IpcTypes.DirectionOf(row.CertificateType);
        row.InvoiceNumber = string.IsNullOrWhiteSpace(row.InvoiceNumber) ? null : row.InvoiceNumber.Trim();
        row.RejectionReason = string.IsNullOrWhiteSpace(row.RejectionReason) ? null : row.RejectionReason.Trim();
        // Only ThisPeriodWork and NetPayable are checked for sign; the other amounts are not
        // validated here.
        if (row.ThisPeriodWork < 0 || row.NetPayable < 0)
            return Result.Fail("VALIDATION", "Certificate amounts cannot be negative.");
        // The range is inclusive, so 0 and 100 pass and 100.01 fails.
        if (row.TaxPercent is < 0 or > 100)
            return Result.Fail("VALIDATION", "نسبة الضريبة يجب أن تكون بين 0 و 100.");
        return !string.IsNullOrWhiteSpace(row.Number) && row.ProjectId != Guid.Empty
            ? Result.Ok()
            : Result.Fail("VALIDATION", "Certificate number and project are required.");
    }
}

/// <summary>HR onboarding checklist header.</summary>
public sealed class OnboardingChecklist
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid EmployeeId { get; set; }
    public string Number { get; set; } = string.Empty;
    public string TemplateName { get; set; } = string.Empty;
    /// <summary>Open | InProgress | Completed | Cancelled</summary>
    public string Status { get; set; } = "Open";
    public DateTimeOffset StartedAt { get; set; }
    public DateTimeOffset? CompletedAt { get; set; }
    public string? Notes { get; set; }
}

/// <summary>
/// These HR classes are plain mutable property bags; no rule in this file normalizes them, so their
/// Status strings are constrained only by the sets documented in their summaries.
/// </summary>
public sealed class OnboardingTask
{
    public Guid Id { get; set; }
    public Guid ChecklistId { get; set; }
    public string Title { get; set; } = string.Empty;
    public string ResponsibleDept { get; set; } = string.Empty;
    /// <summary>Open | Done | Skipped</summary>
    public string Status { get; set; } = "Open";
    public DateTimeOffset? DueDate { get; set; }
    public string? Notes { get; set; }
}

/// <summary>End-of-employment clearance record.</summary>
public sealed class OffboardingClearance
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid EmployeeId { get; set; }
    public string Number { get; set; } = string.Empty;
    /// <summary>Resignation | Termination | EndOfContract | Retirement | Death</summary>
    public string Reason { get; set; } = "Resignation";
    public DateTimeOffset RequestedAt { get; set; }
    public bool AssetsReturned { get; set; }
    public bool AccessRevoked { get; set; }
    public bool FinalSettlementDone { get; set; }
    public bool ExitInterviewDone { get; set; }
    /// <summary>
    /// Unlike the other enumerated strings, this Status has no documented set of values; it only
    /// defaults to "Open".
    /// </summary>
    public string Status { get; set; } = "Open";
    public DateTimeOffset? ClearedAt { get; set; }
    public string? Notes { get; set; }
}

/// <summary>HR helpdesk / employee case.</summary>
public sealed class HrCase
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid EmployeeId { get; set; }
    public string Number { get; set; } = string.Empty;
    /// <summary>Request | Complaint | Sick | Manual | Incident</summary>
    public string CaseType { get; set; } = "Request";
    public string Title { get; set; } = string.Empty;
    public DateTimeOffset OpenedAt { get; set; }
    public string Status { get; set; } = "Open";
    public DateTimeOffset? ClosedAt { get; set; }
    public string? Notes { get; set; }
}

/// <summary>
/// قواعد الضمانات البنكية لعقود المشاريع — التحقق والتنبيهات.
/// GuaranteeType الكنسي EN: PerformanceBond, AdvanceGuarantee, RetentionGuarantee, Warranty, BidBond, Insurance.
/// </summary>
public static class GuaranteeRules
{
    public static Result Normalize(ProjectContractGuarantee row)
    {
        row.Number = row.Number.Trim();
        row.ProjectCode = row.ProjectCode.Trim();
        // This match is case-sensitive: only the upper-case short code or the exact canonical name
        // is recognized, so "advance" or null becomes PerformanceBond.
        row.GuaranteeType = row.GuaranteeType?.Trim() switch
        {
            "ADVANCE" or "AdvanceGuarantee" => "AdvanceGuarantee",
            "RETENTION" or "RetentionGuarantee" => "RetentionGuarantee",
            "WARRANTY" or "Warranty" => "Warranty",
            "BID" or "BidBond" => "BidBond",
            "INSURANCE" or "Insurance" => "Insurance",
            _ => "PerformanceBond",
        };
        row.BankName = string.IsNullOrWhiteSpace(row.BankName) ? null : row.BankName.Trim();
        row.Currency = string.IsNullOrWhiteSpace(row.Currency) ? "SAR" : row.Currency.Trim().ToUpperInvariant();
        row.Notes = string.IsNullOrWhiteSpace(row.Notes) ? null : row.Notes.Trim();
        // Status is upper-cased before matching, so any casing of "released" maps to Released;
        // null or unknown values become Active.
        row.Status = row.Status?.Trim().ToUpperInvariant() switch
        {
            "EXPIRED" => "Expired",
            "RELEASED" => "Released",
            "CANCELLED" => "Cancelled",
            _ => "Active",
        };
        if (row.Amount < 0)
            return Result.Fail("VALIDATION", "مبلغ الضمان لا يمكن أن يكون سالباً.");
        // Equal dates pass; only an expiry strictly before the issue date fails.
        if (row.ExpiryDate < row.IssueDate)
            return Result.Fail("VALIDATION", "تاريخ الانتهاء قبل تاريخ الإصدار.");
        return !string.IsNullOrWhiteSpace(row.Number) && row.ProjectId != Guid.Empty
            ? Result.Ok()
            : Result.Fail("VALIDATION", "رقم الضمان والمشروع مطلوبان.");
    }

    /// <summary>تنبيهات الانتهاء داخل 30 يوماً (للضمانات النشطة فقط).</summary>
    public static IReadOnlyList<ProjectControlCenter.Alert> BuildExpiryAlerts(IReadOnlyList<ProjectContractGuarantee> rows, DateTimeOffset asOf)
    {
        var alerts = new List<ProjectControlCenter.Alert>();
        // Status is compared case-insensitively, so rows that were never normalized still qualify;
        // guarantees that are not active produce no alert at all.
        foreach (var g in rows.Where(r => string.Equals(r.Status, "Active", StringComparison.OrdinalIgnoreCase)))
        {
            // Days are the ceiling of the UTC difference, so a partial day counts as a whole one:
            // 6.2 days ahead becomes 7 (Critical), and 7.5 becomes 8 (Warning).
            var days = (int)Math.Ceiling((g.ExpiryDate.UtcDateTime - asOf.UtcDateTime).TotalDays);
            // A guarantee that expired less than a day ago has a difference between −1 and 0,
            // whose ceiling is 0. It therefore lands here as expiring within 0 days at Critical,
            // not in the expired branch.
            if (days <= 30 && days >= 0)
            {
                var level = days <= 7 ? "Critical" : "Warning";
                alerts.Add(new ProjectControlCenter.Alert(level, "GUARANTEE_EXPIRING", $"ضمان {g.Number} ينتهي خلال {days} يوم ({g.GuaranteeType})"));
            }
            else if (days < 0)
            {
                // Expired alerts begin at −1: an expiry 1.5 days ago gives ceiling(−1.5) = −1,
                // reported as 1 day. They stay Critical however old, while guarantees more than 30
                // days ahead produce nothing.
                alerts.Add(new ProjectControlCenter.Alert("Critical", "GUARANTEE_EXPIRED", $"ضمان {g.Number} منتهٍ منذ {Math.Abs(days)} يوم"));
            }
        }
        return alerts;
    }
}

/// <summary>أنواع خصم المقاولين في المستخلص — EN canonical.</summary>
public static class IpcDeductionTypes
{
    public const string Penalty = "Penalty";
    public const string Delay = "Delay";
    public const string Insurance = "Insurance";
    public const string Other = "Other";

    /// <summary>
    /// Matching is case-sensitive after trimming: "PENALTY" and "Penalty" both work, but "penalty"
    /// and null fall to Other.
    /// </summary>
    public static string Canonical(string? raw) => raw?.Trim() switch
    {
        "PENALTY" or Penalty => Penalty,
        "DELAY" or Delay => Delay,
        "INSURANCE" or Insurance => Insurance,
        _ => Other,
    };
}

public static class IpcDeductionRules
{
    /// <summary>
    /// Itemized rows fully replace the legacy figure as soon as one exists: rows of 100 and 50 with
    /// a legacy 500 give 150. The result is floored at zero, so no rows with a legacy −20 gives 0.
    /// </summary>
    public static decimal EffectiveTotal(IReadOnlyCollection<ProjectProgressCertificateDeduction> deductions, decimal legacyOtherDeductions)
    {
        if (deductions.Count == 0)
            return Math.Max(0, legacyOtherDeductions);
        return Math.Max(0, deductions.Sum(d => d.Amount));
    }

    public static Result Normalize(ProjectProgressCertificateDeduction row)
    {
        row.DeductionType = IpcDeductionTypes.Canonical(row.DeductionType);
        // Basis uses the same case-sensitive pattern; anything else, null included, becomes Fixed.
        row.Basis = row.Basis?.Trim() switch
        {
            "PERCENT" or "Percent" => "Percent",
            "DAYS" or "Days" => "Days",
            _ => "Fixed",
        };
        row.GlAccountCode = string.IsNullOrWhiteSpace(row.GlAccountCode) ? null : row.GlAccountCode.Trim();
        row.Notes = string.IsNullOrWhiteSpace(row.Notes) ? null : row.Notes.Trim();
        // Amount is the only validated field, and a zero amount is accepted.
        if (row.Amount < 0)
            return Result.Fail("VALIDATION", "مبلغ الخصم لا يمكن أن يكون سالباً.");
        return Result.Ok();
    }

    public static void ApplyNet(ProjectProgressCertificate cert)
    {
        // A null Deductions list is treated as empty, which makes the total fall back to
        // OtherDeductions.
        var deductions = EffectiveTotal(cert.Deductions ?? new List<ProjectProgressCertificateDeduction>(), cert.OtherDeductions);
        // Tax is taken on gross floored at zero and rounded to four places, away from zero at the
        // midpoint: gross 1000 at 15 percent gives 150.
        cert.TaxAmount = Math.Round(Math.Max(0, cert.GrossPayable) * cert.TaxPercent / 100m, 4, MidpointRounding.AwayFromZero);
        // Continuing the example, deductions of 200 give a net of 1000 + 150 − 200 = 950. Net is
        // not floored, so large deductions produce a negative NetPayable, which
        // NormalizeProgressCertificate rejects if it runs afterwards.
        cert.NetPayable = Math.Round(cert.GrossPayable + cert.TaxAmount - deductions, 4, MidpointRounding.AwayFromZero);
    }
}

/// <summary>
/// حالات مسير المستخلص — مطابقة لـ ProjectIpcWorkflowService.
/// Draft → Submitted → UnderReview → Approved → Invoiced → Posted → Paid → Closed;
/// Rejected (قابل لإعادة الإرسال) و Cancelled نهائيتان.
/// </summary>
public static class IpcStatuses
{
    public const string Draft = "Draft";
    public const string Submitted = "Submitted";
    public const string UnderReview = "UnderReview";
    public const string Approved = "Approved";
    public const string Rejected = "Rejected";
    public const string Invoiced = "Invoiced";
    public const string Posted = "Posted";
    public const string Paid = "Paid";
    public const string Closed = "Closed";
    public const string Cancelled = "Cancelled";

    /// <summary>
    /// Matching is case-insensitive with several aliases; null and unrecognized values become
    /// Draft, so they are treated as editable.
    /// </summary>
    public static string Canonical(string? value) => value?.Trim().ToUpperInvariant() switch
    {
        "SUBMITTED" => Submitted,
        "UNDERREVIEW" or "UNDER_REVIEW" or "REVIEW" => UnderReview,
        "APPROVED" => Approved,
        "REJECTED" => Rejected,
        "INVOICED" => Invoiced,
        "POSTED" => Posted,
        "PAID" => Paid,
        "CLOSED" => Closed,
        "CANCELLED" or "CANCELED" => Cancelled,
        _ => Draft,
    };

    /// <summary>
    /// Rejected counts as editable, in line with the transitions below that let it return to Draft
    /// or Submitted; Approved onward and Cancelled are locked.
    /// </summary>
    public static bool IsEditable(string? status) =>
        Canonical(status) is Draft or Submitted or UnderReview or Rejected;

    public static bool IsLocked(string? status) => !IsEditable(status);

    /// <summary>مستخلصات مُنجَزة لحساب التراكم وتقدم المشروع.</summary>
    public static bool CountsAsCertified(string? status) =>
        Canonical(status) is Approved or Invoiced or Posted or Paid or Closed;

    /// <summary>
    /// Keys must be the canonical constants, because NextStates looks up the canonicalized value
    /// with ordinal comparison. Approved can still move back to Rejected, Posted can no longer be
    /// cancelled, and Closed and Cancelled have no successors.
    /// </summary>
    private static readonly Dictionary<string, string[]> Allowed = new(StringComparer.Ordinal)
    {
        [Draft] = [Submitted, Cancelled],
        [Submitted] = [UnderReview, Approved, Rejected, Draft, Cancelled],
        [UnderReview] = [Approved, Rejected, Submitted, Cancelled],
        [Rejected] = [Draft, Submitted, Cancelled],
        [Approved] = [Invoiced, Rejected, Cancelled],
        [Invoiced] = [Posted, Cancelled],
        [Posted] = [Paid, Closed],
        [Paid] = [Closed],
        [Closed] = [],
        [Cancelled] = [],
    };

    /// <summary>
    /// Input is canonicalized first, so null or unrecognized statuses return Draft's successors,
    /// Submitted and Cancelled, rather than an empty list.
    /// </summary>
    public static IReadOnlyList<string> NextStates(string? from) =>
        Allowed.TryGetValue(Canonical(from), out var next) ? next : [];
}

/// <summary>أنواع مستخلص المقاولين — RetentionRelease يخصم من الضمانات.</summary>
public static class IpcTypes
{
    public const string Advance = "Advance";
    public const string Interim = "Interim";
    public const string Final = "Final";
    public const string Additional = "Additional";
    public const string Adjustment = "Adjustment";
    public const string Subcontract = "Subcontract";
    public const string Supply = "Supply";
    public const string RetentionRelease = "RetentionRelease";

    /// <summary>
    /// Unknown or null types become Interim; several aliases collapse into Supply and Subcontract.
    /// </summary>
    public static string Canonical(string? value) => value?.Trim().ToUpperInvariant() switch
    {
        "ADVANCE" or "INITIAL" => Advance,
        "FINAL" => Final,
        "ADDITIONAL" => Additional,
        "ADJUSTMENT" => Adjustment,
        "SUBCONTRACT" or "SUBCONTRACTOR" => Subcontract,
        "SUPPLY" or "MATERIAL" or "DELIVERY" or "MATERIALSUPPLY" => Supply,
        "RETENTIONRELEASE" or "RETENTION_RELEASE" => RetentionRelease,
        _ => Interim,
    };

    /// <summary>أنواع تتطلب قياساً (إلزامية في التحقق).</summary>
    public static bool RequiresMeasurement(string? type) =>
        Canonical(type) is Interim or Final or Additional or Subcontract or Supply;

    /// <summary>الاتجاه المحاسبي: تحميل العميل أو استحقاق تكلفة المقاول.</summary>
    public static string DirectionOf(string? type) =>
        Canonical(type) is Subcontract or Supply ? "Purchase" : "Sales";
}

public sealed record IpcContractTerms(decimal ContractValue, decimal RetentionPercent, decimal AdvanceAmount)
{
    /// <summary>
    /// Value falls back to RevisedBudget only when ContractValue is zero or negative; retention and
    /// advance always come from the project.
    /// </summary>
    public static IpcContractTerms FromProject(Project project) =>
        new(project.ContractValue > 0 ? project.ContractValue : project.RevisedBudget,
            project.RetentionPercent,
            project.AdvanceAmount);

    public static IpcContractTerms FromParty(Project project, ProjectParty? party)
    {
        // A party without a positive contract value yields the project's terms for all three
        // fields, not just the value. Otherwise all three come from the party, even if its
        // retention or advance is zero.
        if (party is null || party.ContractValue <= 0)
            return FromProject(project);
        return new(party.ContractValue, party.RetentionPercent, party.AdvanceAmount);
    }
}

/// <summary>طريقة النسبة التراكمية في المستخلص: قياس الكميات / تقدير القيمة / مرجّح.</summary>
public static class IpcProgressMethods
{
    public const string Quantity = "Quantity";
    public const string Value = "Value";
    public const string Weighted = "Weighted";

    /// <summary>
    /// Unknown or null methods become Weighted.
    /// </summary>
    public static string Canonical(string? value) => value?.Trim().ToUpperInvariant() switch
    {
        "QUANTITY" or "QTY" => Quantity,
        "VALUE" or "AMOUNT" => Value,
        _ => Weighted,
    };
}
