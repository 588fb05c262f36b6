namespace LanreRen.Core.Health;

/// <summary>
/// A payer's approval for a policy holder. The approved amount caps the payer share of the lines
/// that carry this approval.
/// </summary>
public sealed class InsuranceApproval
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Number { get; set; } = string.Empty;
    public Guid PatientId { get; set; }
    public Guid PolicyId { get; set; }
    public Guid? EncounterId { get; set; }
    public string? ApprovalCode { get; set; }
    public decimal RequestedAmount { get; set; }
    public decimal ApprovedAmount { get; set; }
    /// <summary>Draft, Requested, Approved, PartiallyApproved, Rejected or Expired.</summary>
    public string Status { get; set; } = "Draft";
    public string? RejectionReason { get; set; }
    public string? Notes { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }
}
