namespace LanreRen.Core.Masters;

/// <summary>
/// One employee's pay slip for a period. With ApplyStatutory the statutory engine fills the
/// deductions by country; otherwise net pay is basic + allowances − deductions.
/// </summary>
public sealed class PayrollSlip
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Number { get; set; } = string.Empty;
    public Guid EmployeeId { get; set; }
    /// <summary>Pay period code, e.g. 2026-09.</summary>
    public string PeriodCode { get; set; } = string.Empty;
    public string CountryCode { get; set; } = "SA";
    public string Currency { get; set; } = CurrencyCatalog.DefaultCode;
    public decimal BasicSalary { get; set; }
    public decimal Allowances { get; set; }
    public decimal Deductions { get; set; }
    public decimal NetPay { get; set; }
    public bool ApplyStatutory { get; set; }
    /// <summary>How net pay was computed: MANUAL or the statutory engine's name.</summary>
    public string? CalcEngine { get; set; }
    /// <summary>Draft | Posted</summary>
    public string Status { get; set; } = "Draft";
    public string? Notes { get; set; }
}
