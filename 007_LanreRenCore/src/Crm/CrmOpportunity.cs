namespace LanreRen.Core.Crm;

/// <summary>
/// Sales opportunity, usually converted from a lead and later into a quotation. State is Open,
/// Converted or Lost (see CrmPipelineRules).
/// </summary>
public sealed class CrmOpportunity
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Number { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public Guid? LeadId { get; set; }
    public Guid? PartyId { get; set; }
    public decimal ExpectedAmount { get; set; }
    public string Currency { get; set; } = "EGP";
    public string? Notes { get; set; }
    public Guid? ConvertedQuoteId { get; set; }
    public string State { get; set; } = "Open";
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }
}
