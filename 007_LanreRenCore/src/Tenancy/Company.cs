namespace LanreRen.Core.Tenancy;

/// <summary>
/// A legal entity inside a tenant; company books are isolated by CompanyId. IndustryCode is the
/// company's main activity, which each branch's activity must be compatible with.
/// </summary>
public sealed class Company
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string LocalName { get; set; } = string.Empty;
    public string? ShortName { get; set; }
    public string Status { get; set; } = "Active";
    public string? TaxId { get; set; }
    public string CountryCode { get; set; } = string.Empty;
    public string CurrencyCode { get; set; } = string.Empty;
    public string Locale { get; set; } = string.Empty;
    public string? IndustryCode { get; set; }
    public DateTimeOffset? IndustryCodeUpdatedAt { get; set; }

    /// <summary>First month of the fiscal year, 1 to 12.</summary>
    public int FiscalYearStartMonth { get; set; } = 1;

    public Guid? LogoAttachmentId { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? Website { get; set; }
    public string? AddressLine { get; set; }
    public string? BuildingNo { get; set; }
    public string? Street { get; set; }
    public string? City { get; set; }
    public string? PostalCode { get; set; }
    public string? Notes { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }
}
