namespace LanreRen.Core.Masters;

/// <summary>The money figures of a progress certificate, built by <see cref="IpcRules.BuildTotals(Project, string?, decimal, decimal, decimal, decimal, decimal)"/>.</summary>
public sealed record IpcTotals(
    decimal ContractValue,
    decimal PreviousCertified,
    decimal ThisPeriodWork,
    decimal CumulativeWork,
    decimal RetentionPercent,
    decimal RetentionHeld,
    decimal RetentionBalance,
    decimal RetentionReleased,
    decimal AdvanceRecovered,
    decimal NetPayable,
    decimal RemainingContract,
    decimal ProgressPercent);
