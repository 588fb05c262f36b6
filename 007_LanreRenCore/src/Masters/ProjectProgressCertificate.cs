namespace LanreRen.Core.Masters;

/// <summary>
/// Interim payment certificate (IPC, مستخلص) of a project: work certified this period, the
/// retention held, the advance recovered, deductions and tax, giving the net payable. Sales
/// certificates bill the client; Subcontract / Supply certificates accrue a supplier's cost.
/// </summary>
public sealed class ProjectProgressCertificate
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid ProjectId { get; set; }
    public string Number { get; set; } = string.Empty;
    /// <summary>See <see cref="IpcTypes"/>.</summary>
    public string CertificateType { get; set; } = IpcTypes.Interim;
    /// <summary>Sales | Purchase, derived from the type.</summary>
    public string Direction { get; set; } = "Sales";
    /// <summary>Client or subcontractor / supplier the certificate is issued for.</summary>
    public Guid? PartyId { get; set; }
    public DateTimeOffset? CertificateDate { get; set; }
    public DateTimeOffset? PeriodFrom { get; set; }
    public DateTimeOffset? PeriodTo { get; set; }
    /// <summary>See <see cref="IpcProgressMethods"/>.</summary>
    public string ProgressMethod { get; set; } = IpcProgressMethods.Weighted;
    public decimal ThisPeriodWork { get; set; }
    public decimal CumulativeWork { get; set; }
    public decimal AdvanceRecovered { get; set; }
    public decimal RetentionReleased { get; set; }
    /// <summary>Legacy single deduction amount, used only when no itemized Deductions exist.</summary>
    public decimal OtherDeductions { get; set; }
    public decimal GrossPayable { get; set; }
    public decimal TaxPercent { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal NetPayable { get; set; }
    /// <summary>See <see cref="IpcStatuses"/>.</summary>
    public string Status { get; set; } = IpcStatuses.Draft;
    public string? RejectionReason { get; set; }
    public Guid? InvoiceId { get; set; }
    public string? InvoiceNumber { get; set; }
    public string? Notes { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public List<ProjectProgressCertificateLine> Lines { get; set; } = new();
    public List<ProjectProgressCertificateDeduction> Deductions { get; set; } = new();
}
