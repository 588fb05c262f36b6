/*
 * Records the disposal of one asset, given by AssetId, with its date and sale proceeds. State
 * starts at Draft, and JournalEntryId is optional, so a disposal can exist without a journal
 * entry.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Assets;

public sealed class AssetDisposal
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid AssetId { get; set; }
    public string Number { get; set; } = string.Empty;
    public DateTimeOffset DisposalDate { get; set; }
    public decimal Proceeds { get; set; }
    public string State { get; set; } = "Draft";
    public Guid? JournalEntryId { get; set; }
    public string? Notes { get; set; }
}
