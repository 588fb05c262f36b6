namespace LanreRen.Core.Masters;

/// <summary>Bank guarantee or bond held on a project contract; see <see cref="GuaranteeRules"/>.</summary>
public sealed class ProjectContractGuarantee
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid ProjectId { get; set; }
    public string ProjectCode { get; set; } = string.Empty;
    public string Number { get; set; } = string.Empty;
    /// <summary>PerformanceBond | AdvanceGuarantee | RetentionGuarantee | Warranty | BidBond | Insurance</summary>
    public string GuaranteeType { get; set; } = "PerformanceBond";
    public string? BankName { get; set; }
    public decimal Amount { get; set; }
    public string Currency { get; set; } = CurrencyCatalog.DefaultCode;
    public DateTimeOffset IssueDate { get; set; }
    public DateTimeOffset ExpiryDate { get; set; }
    /// <summary>Active | Expired | Released | Cancelled</summary>
    public string Status { get; set; } = "Active";
    public string? Notes { get; set; }
}
