namespace LanreRen.Core.Health;

/// <summary>
/// A recall notice. Only Active recalls whose EffectiveFrom has passed block sales and dispenses.
/// </summary>
public sealed class PharmacyRecall
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string NoticeNumber { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string? Source { get; set; }
    /// <summary>Draft, Active or Closed.</summary>
    public string Status { get; set; } = "Draft";
    /// <summary>
    /// Null puts the recall in force at once.
    /// </summary>
    public DateTimeOffset? EffectiveFrom { get; set; }
    public string? Notes { get; set; }
    public List<PharmacyRecallLine> Lines { get; set; } = new();
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }
}
