namespace LanreRen.Core.Masters;

/// <summary>
/// Cost committed to a project by a source document (purchase order, subcontract …), tracked
/// against what was received and invoiced; see <see cref="CommitmentRules"/>.
/// </summary>
public sealed class ProjectCommitment
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid ProjectId { get; set; }
    public string ProjectCode { get; set; } = string.Empty;
    public string Number { get; set; } = string.Empty;
    /// <summary>PO | Subcontract | …</summary>
    public string SourceType { get; set; } = "PO";
    public Guid? SourceId { get; set; }
    public Guid? PartyId { get; set; }
    public DateTimeOffset CommitmentDate { get; set; }
    public decimal CommittedAmount { get; set; }
    public decimal ReceivedAmount { get; set; }
    public decimal InvoicedAmount { get; set; }
    public string Currency { get; set; } = CurrencyCatalog.DefaultCode;
    /// <summary>Open | Partial | Closed | Cancelled</summary>
    public string Status { get; set; } = "Open";
    public string? Notes { get; set; }
}
