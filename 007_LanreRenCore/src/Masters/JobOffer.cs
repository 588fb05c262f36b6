/*
 * Records one salary offer against a recruitment application, with no logic of its own.
 */
namespace LanreRen.Core.Masters;

/// <summary>Job offer made on a recruitment application.</summary>
public sealed class JobOffer
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Number { get; set; } = string.Empty;
    /// <summary>
    /// Links to the application by Id only; it is Guid.Empty until set.
    /// </summary>
    public Guid ApplicationId { get; set; }
    /// <summary>
    /// Expressed in Currency below.
    /// </summary>
    public decimal Salary { get; set; }
    public string Currency { get; set; } = CurrencyCatalog.DefaultCode;
    /// <summary>Draft | Sent | Accepted | Rejected</summary>
    public string Status { get; set; } = "Draft";
    public string? Notes { get; set; }
}
