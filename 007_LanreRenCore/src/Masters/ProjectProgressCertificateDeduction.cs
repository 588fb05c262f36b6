namespace LanreRen.Core.Masters;

/// <summary>An itemized deduction on a progress certificate (penalty, delay, insurance …).</summary>
public sealed class ProjectProgressCertificateDeduction
{
    public Guid Id { get; set; }
    public Guid CertificateId { get; set; }
    /// <summary>See <see cref="IpcDeductionTypes"/>.</summary>
    public string DeductionType { get; set; } = IpcDeductionTypes.Other;
    /// <summary>Fixed | Percent | Days</summary>
    public string Basis { get; set; } = "Fixed";
    public decimal Amount { get; set; }
    public string? GlAccountCode { get; set; }
    public string? Notes { get; set; }
}
