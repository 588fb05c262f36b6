/*
 * Holds one numbered period of an asset's lease schedule. The payment due on PaymentDate is split
 * into Interest and Principal, and ClosingLiability is the liability left after it; Status starts
 * at Scheduled.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Assets;

public sealed class AssetLeaseScheduleLine
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid AssetId { get; set; }
    public int Period { get; set; }
    public DateTimeOffset PaymentDate { get; set; }
    public decimal Payment { get; set; }
    public decimal Interest { get; set; }
    public decimal Principal { get; set; }
    public decimal ClosingLiability { get; set; }
    public string Status { get; set; } = "Scheduled";
}
