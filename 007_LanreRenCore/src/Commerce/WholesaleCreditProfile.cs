/*
 * Holds one party's wholesale terms and grouping, keyed by PartyId: segment, territory, sales
 * representative, payment terms and credit days, pricing and discount groups, collection route,
 * contract discount, and risk, hold and account status.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Commerce;

/// <summary>Extended wholesale credit controls layered over party credit limit.</summary>
public sealed class WholesaleCreditProfile : IOperatingActivityScoped
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }
    public Guid PartyId { get; set; }
    public string Segment { get; set; } = string.Empty;
    public string Territory { get; set; } = string.Empty;
    public string SalesRepresentative { get; set; } = string.Empty;
    public string PaymentTerms { get; set; } = string.Empty;
    public int CreditDays { get; set; }
    public string PricingGroup { get; set; } = string.Empty;
    public string DiscountGroup { get; set; } = string.Empty;
    public string CollectionRoute { get; set; } = string.Empty;
    /// <summary>
    /// A new profile starts with RiskStatus "Normal", WarningPercent 90, CurrencyCode "SAR" and
    /// AccountStatus "Active", and with CreditBlocked false.
    /// </summary>
    public string RiskStatus { get; set; } = "Normal";
    public decimal WarningPercent { get; set; } = 90m;
    /// <summary>
    /// CreditBlocked is separate from RiskStatus and AccountStatus, so a profile can be blocked
    /// while those strings still read "Normal" and "Active".
    /// </summary>
    public bool CreditBlocked { get; set; }
    public decimal ContractDiscount { get; set; }
    public string TradeName { get; set; } = string.Empty;
    public string CurrencyCode { get; set; } = "SAR";
    public string AccountStatus { get; set; } = "Active";
    public string HoldReason { get; set; } = string.Empty;
    public DateTimeOffset UpdatedAt { get; set; }
}
