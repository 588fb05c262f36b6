/*
 * Records the move of one asset between locations, custodians, cost centers, projects or
 * departments. Each of these is an optional From/To pair, so one transfer can change any subset of
 * them.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Assets;

public sealed class AssetTransfer
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid AssetId { get; set; }
    public string Number { get; set; } = string.Empty;
    public DateTimeOffset TransferDate { get; set; }
    public string? FromLocation { get; set; }
    public string? ToLocation { get; set; }
    public Guid? FromCustodianEmployeeId { get; set; }
    public Guid? ToCustodianEmployeeId { get; set; }
    public string? FromCostCenterCode { get; set; }
    public string? ToCostCenterCode { get; set; }
    public string? FromProjectCode { get; set; }
    public string? ToProjectCode { get; set; }
    public string? FromDepartment { get; set; }
    public string? ToDepartment { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Depreciation runs and disposals start as Draft, but a transfer defaults to Posted.
    /// </summary>
    public string State { get; set; } = "Posted";
}
