/*
 * Immutable project figures for reporting; retention percent and advance amount default to zero
 * when callers omit them.
 */
namespace LanreRen.Core.Reporting;

public sealed record ReportProject(
    string Code,
    string Name,
    string Status,
    decimal ContractValue,
    decimal BudgetAmount,
    decimal RevisedBudget,
    decimal ProgressPercent,
    decimal PlannedCost,
    decimal ActualCost,
    decimal RetentionPercent = 0m,
    decimal AdvanceAmount = 0m);
