/*
 * Holds one component amount on a payroll slip, tied to its slip through SlipId and named by
 * ComponentCode. ComponentKind defaults to Earning and Source defaults to Manual.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Payroll;

/// <summary>
/// One pay-component line of a payroll slip.
/// </summary>
public sealed class PayrollSlipLine
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid SlipId { get; set; }
    public string ComponentCode { get; set; } = string.Empty;

    public string ComponentKind { get; set; } = "Earning";
    public decimal Amount { get; set; }

    public string Source { get; set; } = "Manual";

    public string Label { get; set; } = string.Empty;

    public PayrollSlipLine() { }
}
