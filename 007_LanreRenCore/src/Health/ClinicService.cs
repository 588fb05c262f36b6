/*
 * Data holder for one billable clinic service in a tenant and company, optionally tied to a branch
 * and product, with its price, VAT percent, default duration and approval flag; it has no logic of
 * its own.
 */
namespace LanreRen.Core.Health;

public sealed class ClinicService
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid? ProductId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? LocalName { get; set; }
    public string Category { get; set; } = "Consultation";
    public string? SpecialtyCode { get; set; }
    public string? BillingCode { get; set; }
    /// <summary>
    /// New services default to 15-minute slots, matching a practitioner's default SlotMinutes.
    /// </summary>
    public int DurationMinutes { get; set; } = 15;
    public decimal Price { get; set; }
    public bool IsInsurable { get; set; } = true;
    public decimal VatPercent { get; set; }
    public bool RequiresApproval { get; set; }
    public string Status { get; set; } = "Active";
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }
}
