/*
 * Record for one interaction rule between two drugs, named by DrugA and DrugB with optional ATC
 * codes; CompanyId is nullable here, so a rule can exist without a company.
 */
namespace LanreRen.Core.Health;

public sealed class DrugInteraction
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid? CompanyId { get; set; }
    public string DrugA { get; set; } = string.Empty;
    public string DrugB { get; set; } = string.Empty;
    public string? AtcA { get; set; }
    public string? AtcB { get; set; }
    public string Severity { get; set; } = "High";
    public string Message { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
    public DateTimeOffset CreatedAt { get; set; }
}
