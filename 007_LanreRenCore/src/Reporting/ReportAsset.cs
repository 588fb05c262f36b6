/*
 * Immutable record holding one asset's cost and depreciation figures, with defaulted life, method
 * and salvage.
 */
namespace LanreRen.Core.Reporting;

public sealed record ReportAsset(
    string Code,
    string Name,
    string Status,
    string Category,
    decimal OriginalCost,
    decimal AccumulatedDepreciation,
    decimal NetBookValue,
    int UsefulLifeMonths = 60,
    string DepreciationMethod = "SL",
    decimal SalvageValue = 0m);
