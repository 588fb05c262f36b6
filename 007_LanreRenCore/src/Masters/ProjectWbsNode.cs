namespace LanreRen.Core.Masters;

/// <summary>
/// One node of a project's WBS / bill of quantities. Sections (<see cref="BoqNodeKinds"/>) group
/// items; items carry contract quantity and rate, and track measured, purchased and billed
/// quantities plus budget, committed and actual cost.
/// </summary>
public sealed class ProjectWbsNode
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid ProjectId { get; set; }
    public Guid? ParentId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    /// <summary>Section | Item</summary>
    public string NodeKind { get; set; } = BoqNodeKinds.Item;
    public int Level { get; set; }
    /// <summary>Ordinal sort key built from the tree position, e.g. "001.002".</summary>
    public string SortCode { get; set; } = string.Empty;
    public string? UnitOfMeasure { get; set; }
    /// <summary>Contract quantity.</summary>
    public decimal Quantity { get; set; }
    /// <summary>Contract (selling) rate per unit.</summary>
    public decimal UnitRate { get; set; }
    /// <summary>Budgeted cost rate per unit.</summary>
    public decimal CostRate { get; set; }
    public decimal MeasuredQty { get; set; }
    public decimal PurchasedQty { get; set; }
    public decimal BilledQty { get; set; }
    public decimal PlannedCost { get; set; }
    public decimal BudgetCost { get; set; }
    public decimal CommittedCost { get; set; }
    public decimal ActualCost { get; set; }
    public decimal PlannedHours { get; set; }
    public decimal ActualHours { get; set; }
    public decimal ProgressPercent { get; set; }
    public bool AllowOverrun { get; set; }
    public decimal OverrunTolerancePercent { get; set; }
    public string Status { get; set; } = "Open";
    public DateTimeOffset? ApprovedAt { get; set; }
}
