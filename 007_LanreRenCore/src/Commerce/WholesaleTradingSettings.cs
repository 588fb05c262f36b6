/*
 * Holds per-company wholesale switches. By default RequireCreditCheckOnReserve,
 * RequirePodBeforeInvoice and EnforcePriceWaterfall are on, and NumberingSeries is "WS".
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Commerce;

public sealed class WholesaleTradingSettings : IOperatingActivityScoped
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }
    public bool RequireCreditCheckOnReserve { get; set; } = true;
    /// <summary>
    /// Defaults to false, unlike the other three flags.
    /// </summary>
    public bool AllowPartialShipOnCreditHold { get; set; }
    public bool RequirePodBeforeInvoice { get; set; } = true;
    public bool EnforcePriceWaterfall { get; set; } = true;
    public string NumberingSeries { get; set; } = "WS";
    public string Notes { get; set; } = string.Empty;
    public DateTimeOffset UpdatedAt { get; set; }
}
