/*
 * Stores one employee's review for a period code, holding goals and three scores with no logic.
 */
namespace LanreRen.Core.Masters;

/// <summary>An employee's performance review for one period.</summary>
public sealed class PerformanceReview
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Number { get; set; } = string.Empty;
    public Guid EmployeeId { get; set; }
    public string PeriodCode { get; set; } = string.Empty;
    public string? Goals { get; set; }
    /// <summary>
    /// The three scores are stored independently; this type does not derive FinalScore from the
    /// others.
    /// </summary>
    public decimal SelfScore { get; set; }
    public decimal ManagerScore { get; set; }
    public decimal FinalScore { get; set; }
    /// <summary>Draft | Submitted | Final</summary>
    public string Status { get; set; } = "Draft";
    public string? Notes { get; set; }
}
