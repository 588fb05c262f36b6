namespace LanreRen.Host.Endpoints;

/// <summary>
/// PATCH body of a company; a null member leaves the stored value unchanged.
/// </summary>
public sealed record CompanyPatchRequest(string? Code, string? Name, string? LocalName, string? ShortName, string? Status, string? CountryCode, string? IndustryCode, string? CurrencyCode, string? Locale, string? TaxId, string? Phone, string? Email, string? Website, string? AddressLine, string? City, int? FiscalYearStartMonth, string? Notes);
