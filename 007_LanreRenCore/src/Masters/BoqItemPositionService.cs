namespace LanreRen.Core.Masters;

/// <summary>
/// Computed per-line position — quantity & monetary planned/procured/received/billed figures. Read-only.
/// </summary>
/// <param name="NodeId">The BOQ node's id.</param>
/// <param name="Code">Node's short display code.</param>
/// <param name="Name">Node's display name.</param>
/// <param name="ContractValue">The node's contract value.</param>
/// <param name="BudgetCost">The node's budgeted cost.</param>
/// <param name="CommittedCost">The node's committed cost.</param>
/// <param name="ActualCost">The node's actual cost.</param>
/// <param name="RemainingBudget">Budget still left.</param>
/// <param name="CostVariance">The node's cost variance.</param>
/// <param name="PlannedQty">Planned quantity.</param>
/// <param name="PurchasedQty">Purchased quantity.</param>
/// <param name="MeasuredQty">Measured quantity.</param>
/// <param name="BilledQty">Billed quantity.</param>
/// <param name="ProgressPercent">Progress in percent.</param>
public sealed record BoqItemPosition(
    Guid NodeId, string Code, string Name,
    decimal ContractValue, decimal BudgetCost, decimal CommittedCost, decimal ActualCost, decimal RemainingBudget, decimal CostVariance,
    decimal PlannedQty, decimal PurchasedQty, decimal MeasuredQty, decimal BilledQty, decimal ProgressPercent);

/// <summary>The result of a BOQ budget overrun check.</summary>
/// <param name="Allowed">False when the booking is not allowed.</param>
/// <param name="Code">An error code when not Allowed.</param>
/// <param name="Message">Human-readable reason.</param>
/// <param name="Excess">Amount by which the booking exceeds the budget (0 when within budget).</param>
public sealed record BoqOverrunCheck(bool Allowed, string? Code, string? Message, decimal Excess)
{
    /// <summary>
    /// An allowed check with no code, no message and no excess.
    /// </summary>
    /// <returns>The allowed result.</returns>
    public static BoqOverrunCheck Ok() => new(Allowed: true, Code: null, Message: null, Excess: 0m);
}
