namespace LanreRen.Core.Tax;

/// <summary>A tax rate of a book (e.g. VAT14 at 0.14); Rate is a fraction, not a percent.</summary>
public sealed class TaxCode
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public decimal Rate { get; set; }
    public string? CountryCode { get; set; }
    public string Status { get; set; } = "Active";
}
