using System;

namespace LanreRen.Core.Inventory;

/// <summary>
/// Company-scoped master row for units of measure (same pattern as
/// <see cref="ItemCategory"/>). This entity owns the shared unit lookup list.
/// </summary>
public sealed class MeasureUnit
{
    /// <summary>
    /// Scoped by tenant and company like categories, with BranchId optional.
    /// </summary>
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }

    /// <summary>Stable developer slug (e.g. <c>SAR</c>, <c>EA</c>).</summary>
    public string Code { get; set; } = string.Empty;

    /// <summary>
    /// Name is what lists show when no Symbol is set.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Optional short label (e.g. <c>ر.س</c>, <c>وحدة</c>).
    /// </summary>
    public string? Symbol { get; set; }

    /// <summary>Display order (0,1,2…).</summary>
    public int SortOrder { get; set; }

    /// <summary>Active | On Hold | Closed — same three-state convention as
    /// <see cref="ItemCategory.Status"/>.</summary>
    public string Status { get; set; } = "Active";
}
