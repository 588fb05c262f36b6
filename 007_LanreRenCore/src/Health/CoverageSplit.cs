namespace LanreRen.Core.Health;

/// <summary>
/// One line's split from HealthOps.Split: PayerShare + PatientShare equals Gross - Discount.
/// </summary>
public sealed record CoverageSplit(
    decimal Gross,
    decimal Discount,
    decimal CoveragePercent,
    decimal PayerShare,
    decimal PatientShare,
    bool IsCovered,
    string? ExclusionReason);
