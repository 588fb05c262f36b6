/*
 * Describes one fixed unit price for a product, optionally narrowed to a party, customer group or
 * territory, to a minimum quantity and to a date window, with an optional minimum selling price
 * and an Active flag that starts true.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Commerce;

/// <summary>Fixed price by customer, segment, or area (wholesale price book row).</summary>
public sealed class WholesalePriceRule : IOperatingActivityScoped
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }
    /// <summary>
    /// The three scope fields are each nullable, so a rule may set none, one or several of them.
    /// </summary>
    public Guid? PartyId { get; set; }
    public string? CustomerGroup { get; set; }
    public string? Territory { get; set; }
    public Guid ProductId { get; set; }
    public decimal MinQuantity { get; set; }
    public decimal UnitPrice { get; set; }
    public string Kind { get; set; } = "Standard";
    public string? Currency { get; set; } = "SAR";
    public string Unit { get; set; } = "PCS";
    public decimal? MinimumSellingPrice { get; set; }
    public DateTimeOffset? EffectiveFrom { get; set; }
    public DateTimeOffset? EffectiveTo { get; set; }
    public bool Active { get; set; } = true;
    public DateTimeOffset UpdatedAt { get; set; }
}
