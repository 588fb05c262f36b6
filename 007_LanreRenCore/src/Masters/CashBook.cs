namespace LanreRen.Core.Masters;

/// <summary>A cash box or bank account of a book, linked to its GL account by AccountCode.</summary>
public sealed class CashBook
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    /// <summary>Cash | Bank</summary>
    public string Kind { get; set; } = "Cash";
    public string? AccountCode { get; set; }
    public string Currency { get; set; } = CurrencyCatalog.DefaultCode;
    public decimal OpeningBalance { get; set; }
    public string Status { get; set; } = "Active";
}
