/*
 * Carries one employee's personal, job, pay, bank and contact details as settable properties with
 * no logic; most descriptive fields are optional strings.
 */
namespace LanreRen.Core.Masters;

/// <summary>Employee master (HR and payroll); cleaned by <see cref="EmployeeRules"/>.</summary>
public sealed class Employee
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    /// <summary>
    /// Nullable, unlike CompanyId, so an employee need not belong to a branch.
    /// </summary>
    public Guid? BranchId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? NameEn { get; set; }
    public string? Gender { get; set; }
    public string? NationalId { get; set; }
    public string? Nationality { get; set; }
    public string? MaritalStatus { get; set; }
    public string? EmploymentType { get; set; }
    public string? JobTitle { get; set; }
    public string? JobGrade { get; set; }
    public string? Department { get; set; }
    public string? WorkLocation { get; set; }
    /// <summary>
    /// The cost center is linked by its code string, not by a CostCenter Id.
    /// </summary>
    public string? CostCenterCode { get; set; }
    /// <summary>
    /// All three dates are optional; this type enforces no order between them.
    /// </summary>
    public DateTimeOffset? HireDate { get; set; }
    public DateTimeOffset? ProbationEndDate { get; set; }
    public DateTimeOffset? TerminationDate { get; set; }
    /// <summary>
    /// The amount is in SalaryCurrency, which defaults to the catalog's default code.
    /// </summary>
    public decimal BasicSalary { get; set; }
    public string SalaryCurrency { get; set; } = CurrencyCatalog.DefaultCode;
    /// <summary>Monthly | Weekly | …</summary>
    public string PayFrequency { get; set; } = "Monthly";
    public string? BankName { get; set; }
    public string? BankIban { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? AddressLine { get; set; }
    public string? EmergencyContact { get; set; }
    public string? EmergencyPhone { get; set; }
    /// <summary>Active | OnLeave | Terminated</summary>
    public string Status { get; set; } = "Active";
    public string? Notes { get; set; }
}
