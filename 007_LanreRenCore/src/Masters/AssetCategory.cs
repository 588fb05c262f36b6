/*
 * Stores one asset category row, scoped by tenant and company with an optional branch; its
 * nullable ParentId links categories into a tree, with a null parent marking a root.
 */
namespace LanreRen.Core.Masters;

// Scoped self-referencing tree; ParentId cycles are checked by AssetCategoryTree.WouldCreateCycle.
public sealed class AssetCategory
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid? ParentId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? LocalName { get; set; }
    public int SortOrder { get; set; }
    public string Status { get; set; } = "Active";
}
