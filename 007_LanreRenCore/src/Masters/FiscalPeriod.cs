namespace LanreRen.Core.Masters;

/// <summary>
/// One fiscal period (usually a month) of a fiscal year. A null BranchId marks a company-wide
/// period; otherwise the period belongs to that branch only.
/// </summary>
public sealed class FiscalPeriod
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string YearCode { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public DateTimeOffset StartDate { get; set; }
    /// <summary>Inclusive end instant, e.g. 23:59:59 on the last day.</summary>
    public DateTimeOffset EndDate { get; set; }
    /// <summary>Open | Closed | Locked</summary>
    public string Status { get; set; } = "Open";
}
