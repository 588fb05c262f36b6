namespace LanreRen.Core.Pos;

/// <summary>
/// Cashier shift; ExpectedCash is the cash the till should hold.
/// </summary>
public sealed class PosShift
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Number { get; set; } = string.Empty;
    public string State { get; set; } = "Open";
    public DateTimeOffset OpenedAt { get; set; }
    public decimal ExpectedCash { get; set; }
}
