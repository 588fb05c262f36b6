namespace LanreRen.Core.Health;

/// <summary>
/// One test result of a lab order. Numeric results are flagged against the reference range; a
/// high bound of zero or less means no range.
/// </summary>
public sealed class HealthLabResult
{
    public Guid Id { get; set; }
    public Guid LabOrderId { get; set; }
    public Guid? ServiceId { get; set; }
    public string? TestCode { get; set; }
    public string TestName { get; set; } = string.Empty;
    public string? ResultValue { get; set; }
    public string? Unit { get; set; }
    public decimal ReferenceLow { get; set; }
    public decimal ReferenceHigh { get; set; }
    /// <summary>Normal, Low, High or Critical.</summary>
    public string? Flag { get; set; }
    public string? Notes { get; set; }
}
