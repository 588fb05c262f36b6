/*
 * Holds a party's request to move its credit limit from CurrentLimit to RequestedLimit, with a
 * Reason and a State that starts at "Draft".
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Commerce;

public sealed class WholesaleCreditIncreaseRequest : IOperatingActivityScoped
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }
    public string Number { get; set; } = string.Empty;
    public Guid PartyId { get; set; }
    public decimal CurrentLimit { get; set; }
    public decimal RequestedLimit { get; set; }
    public string Reason { get; set; } = string.Empty;
    public string State { get; set; } = "Draft";
    /// <summary>
    /// Both decision fields are nullable and stay unset on a new request.
    /// </summary>
    public string? DecisionNote { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? DecidedAt { get; set; }
}
