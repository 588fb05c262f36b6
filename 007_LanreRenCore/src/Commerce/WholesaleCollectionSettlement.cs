/*
 * Records one collection taken from a party, optionally on a trip, and splits it across invoices
 * through allocation rows, each pointing back by SettlementId. Method starts as "Cash" and State
 * as "Draft". The distribution dashboard adds up Amount for settlements created on the current day
 * whose State is not "Cancelled".
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Commerce;

public sealed class WholesaleCollectionSettlement : IOperatingActivityScoped
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }
    public string Number { get; set; } = string.Empty;
    public Guid PartyId { get; set; }
    public Guid? TripId { get; set; }
    public string CollectorName { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public string Method { get; set; } = "Cash";
    public decimal AllocatedAmount { get; set; }
    public bool ReturnedInstrument { get; set; }
    public string State { get; set; } = "Draft";
    public Guid? PaymentId { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public List<WholesaleCollectionAllocation> Allocations { get; set; } = [];
}

/// <summary>
/// One slice of a settlement, applied to the single invoice named by InvoiceId.
/// </summary>
public sealed class WholesaleCollectionAllocation
{
    public Guid Id { get; set; }
    public Guid SettlementId { get; set; }
    public Guid InvoiceId { get; set; }
    public decimal Amount { get; set; }
}
