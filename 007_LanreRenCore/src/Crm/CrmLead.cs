namespace LanreRen.Core.Crm;

/// <summary>
/// Sales lead. State is Open, Converted or Lost (see CrmPipelineRules); a converted lead points at
/// its opportunity.
/// </summary>
public sealed class CrmLead
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Number { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string? Notes { get; set; }
    public Guid? PartyId { get; set; }
    public Guid? ConvertedOpportunityId { get; set; }
    public string State { get; set; } = "Open";
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }
}
