namespace LanreRen.Core.Masters;

/// <summary>Payment term of a book: an invoice falls due DueDays after its date.</summary>
public sealed class PaymentTerm
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public int DueDays { get; set; }
    public bool IsDefault { get; set; }
    public string Status { get; set; } = "Active";
}
