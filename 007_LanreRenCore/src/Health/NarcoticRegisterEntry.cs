namespace LanreRen.Core.Health;

/// <summary>
/// One movement in the controlled-substance register. Every movement except Receipt needs a
/// witness.
/// </summary>
public sealed class NarcoticRegisterEntry
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string RegisterNumber { get; set; } = string.Empty;
    public Guid ProductId { get; set; }
    public string? BatchCode { get; set; }
    /// <summary>Receipt, Dispense, Wastage or Return.</summary>
    public string Movement { get; set; } = "Dispense";
    public decimal QuantityIn { get; set; }
    public decimal QuantityOut { get; set; }
    public decimal BalanceAfter { get; set; }
    public string? WitnessName { get; set; }
    public string? Notes { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
}
