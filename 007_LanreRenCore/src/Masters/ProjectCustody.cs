namespace LanreRen.Core.Masters;

/// <summary>Cash advance (عهدة) issued to an employee for a project; see <see cref="CustodyRules"/>.</summary>
public sealed class ProjectCustody
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Number { get; set; } = string.Empty;
    public string ProjectCode { get; set; } = string.Empty;
    public Guid EmployeeId { get; set; }
    public string? Purpose { get; set; }
    public string Currency { get; set; } = CurrencyCatalog.DefaultCode;
    public DateTimeOffset RequestDate { get; set; }
    public decimal RequestedAmount { get; set; }
    public decimal IssuedAmount { get; set; }
    public decimal SettledAmount { get; set; }
    public decimal ReturnedAmount { get; set; }
    public DateTimeOffset? IssuedAt { get; set; }
    public DateTimeOffset? SettledAt { get; set; }
    /// <summary>Draft | Issued | Settled | Returned | Cancelled</summary>
    public string Status { get; set; } = "Draft";
    public Guid? JournalEntryId { get; set; }
    public string? Notes { get; set; }
}
