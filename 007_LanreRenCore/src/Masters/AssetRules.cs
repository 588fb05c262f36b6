/*
 * Cleans and validates fixed-asset master rows, and derives book value and a monthly depreciation
 * charge from them. Normalize trims text, turns blank optional fields into null, and maps status
 * and method onto fixed spellings. Only then does it check amounts, dates and required fields, so
 * a rejected row is still modified. MonthlyDepreciation compares status and method against the
 * exact spellings Normalize produces, so rows need to go through Normalize first.
 */
using System;
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Masters;

public static class AssetRules
{
    public static Result Normalize(Asset row)
    {
        row.Code = row.Code.Trim();
        row.Name = row.Name.Trim();
        row.Category = Blank(row.Category);
        row.Subcategory = Blank(row.Subcategory);
        row.Barcode = Blank(row.Barcode);
        row.SerialTag = Blank(row.SerialTag);
        row.Manufacturer = Blank(row.Manufacturer);
        row.Model = Blank(row.Model);
        row.Condition = Blank(row.Condition);
        row.Location = Blank(row.Location);
        row.Department = Blank(row.Department);
        row.CostCenterCode = Blank(row.CostCenterCode)?.ToUpperInvariant();
        row.ProjectCode = Blank(row.ProjectCode)?.ToUpperInvariant();
        row.AssetAccountCode = Blank(row.AssetAccountCode);
        row.AccumDepAccountCode = Blank(row.AccumDepAccountCode);
        row.ExpenseAccountCode = Blank(row.ExpenseAccountCode);
        row.GainAccountCode = Blank(row.GainAccountCode);
        row.LossAccountCode = Blank(row.LossAccountCode);
        row.Notes = Blank(row.Notes);
        // An unknown or missing status falls back to InService, and that status still depreciates.
        row.Status = row.Status?.Trim().ToUpperInvariant() switch
        {
            "DRAFT" => "Draft",
            "CAPITALIZED" => "Capitalized",
            "DISPOSED" => "Disposed",
            "FULLYDEPRECIATED" or "FULL" => "FullyDepreciated",
            _ => "InService"
        };
        // Any method other than DB, including null, becomes straight-line SL.
        row.DepreciationMethod = string.Equals(row.DepreciationMethod, "DB", StringComparison.OrdinalIgnoreCase) ? "DB" : "SL";

        if (row.OriginalCost < 0 || row.SalvageValue < 0 || row.AccumulatedDepreciation < 0)
            return Result.Fail("VALIDATION", "Asset amounts cannot be negative.");
        if (row.SalvageValue > row.OriginalCost)
            return Result.Fail("VALIDATION", "Salvage cannot exceed original cost.");
        if (row.UsefulLifeMonths < 1)
            return Result.Fail("VALIDATION", "Useful life must be at least one month.");
        if (row.InServiceDate is { } inSvc && row.AcquisitionDate is { } acq && inSvc < acq)
            return Result.Fail("VALIDATION", "In-service date cannot precede acquisition date.");
        // Code and name are checked last, after trimming, so whitespace-only values fail here.
        if (string.IsNullOrWhiteSpace(row.Code) || string.IsNullOrWhiteSpace(row.Name))
            return Result.Fail("VALIDATION", "Asset code and name are required.");

        return Result.Ok();
    }

    /// <summary>
    /// Clamped at zero when accumulated depreciation exceeds cost. Salvage is not subtracted.
    /// </summary>
    public static decimal NetBookValue(Asset row) => Math.Max(0, row.OriginalCost - row.AccumulatedDepreciation);

    public static decimal MonthlyDepreciation(Asset row)
    {
        // Disposed, Draft and FullyDepreciated rows get no charge, and neither does a row with no
        // useful life.
        if (row.UsefulLifeMonths <= 0 || row.Status is "Disposed" or "Draft" or "FullyDepreciated") return 0;
        var depreciable = row.OriginalCost - row.SalvageValue;
        if (depreciable <= 0) return 0;

        if (row.DepreciationMethod == "DB")
        {
            // Double-declining rate applied to net book value, e.g. 60 months gives 2/60, so a NBV
            // of 9000 gives 300. The charge stops once book value reaches salvage.
            var rate = 2m / row.UsefulLifeMonths;
            var remainingBase = Math.Max(0, depreciable - row.AccumulatedDepreciation);
            return decimal.Round(Math.Min(NetBookValue(row) * rate, remainingBase), 4, MidpointRounding.AwayFromZero);
        }

        // Straight-line example: cost 12000, salvage 0 and 60 months give 200 a month. The last
        // charge is cut to the remaining base, and each result is rounded to four decimals.
        var sl = depreciable / row.UsefulLifeMonths;
        var remaining = Math.Max(0, depreciable - row.AccumulatedDepreciation);
        return decimal.Round(Math.Min(sl, remaining), 4, MidpointRounding.AwayFromZero);
    }

    static string? Blank(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
