namespace LanreRen.Core.Masters;

/// <summary>
/// Materialized debit/credit totals of one account for one fiscal month (see
/// <see cref="AccountBalanceMaterializer"/>).
/// </summary>
public sealed class AccountPeriodBalance
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid AccountId { get; set; }
    public int FiscalYear { get; set; }
    public int FiscalMonth { get; set; }
    public decimal PeriodDebit { get; set; }
    public decimal PeriodCredit { get; set; }
    public int LineCount { get; set; }
    public DateTimeOffset LastUpdatedAt { get; set; }
}
