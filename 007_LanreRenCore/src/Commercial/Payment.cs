/*
 * Plain data holders for a payment and its allocations, with no calculation of their own. A
 * CommercialPayment carries party, direction, method, amount and an optional journal entry link.
 * Each PaymentAllocation records an Amount against one InvoiceId under the payment's Id.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Activity;

namespace LanreRen.Core.Commercial;

public sealed class CommercialPayment : IOperatingActivityScoped
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid PartyId { get; set; }
    public string Number { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to Receive; this class places no limit on other values.
    /// </summary>
    public string Direction { get; set; } = "Receive";
    public string State { get; set; } = "Draft";
    public string Currency { get; set; } = "EGP";
    public decimal Amount { get; set; }
    public string Method { get; set; } = "BankTransfer";
    public string? AccountCode { get; set; }
    public Guid? JournalEntryId { get; set; }
    public string? ActivityCode { get; set; }
    public DateTimeOffset PaidAt { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }
    public List<PaymentAllocation> Allocations { get; set; } = new();
}

public sealed class PaymentAllocation
{
    public Guid Id { get; set; }
    public Guid PaymentId { get; set; }
    public Guid InvoiceId { get; set; }
    public decimal Amount { get; set; }
}
