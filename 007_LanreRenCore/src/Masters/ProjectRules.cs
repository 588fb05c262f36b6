/*
 * Cleans and validates project master rows in place. Classification fields are lower-cased and
 * codes upper-cased. Priority, status and billing type are mapped onto fixed spellings, with
 * defaults of Normal, Active and Fixed. Amount, percentage, date and required-field checks then
 * run in that order, and the first failure is returned.
 */
using System;
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Masters;

public static class ProjectRules
{
    public static Result Normalize(Project row)
    {
        row.Code = row.Code.Trim();
        row.Name = row.Name.Trim();
        row.ProjectType = string.IsNullOrWhiteSpace(row.ProjectType) ? null : row.ProjectType.Trim();
        // Sector, specialty and contract type are lower-cased, while project type keeps its
        // casing.
        row.ConstructionSector = string.IsNullOrWhiteSpace(row.ConstructionSector) ? null : row.ConstructionSector.Trim().ToLowerInvariant();
        row.ConstructionSpecialty = string.IsNullOrWhiteSpace(row.ConstructionSpecialty) ? null : row.ConstructionSpecialty.Trim().ToLowerInvariant();
        row.ContractType = string.IsNullOrWhiteSpace(row.ContractType) ? null : row.ContractType.Trim().ToLowerInvariant();
        // Both fallback branches yield Normal, so any unrecognized or blank priority becomes
        // Normal.
        row.Priority = row.Priority?.Trim().ToUpperInvariant() switch
        {
            "HIGH" => "High",
            "LOW" => "Low",
            "CRITICAL" => "Critical",
            _ => string.IsNullOrWhiteSpace(row.Priority) ? "Normal" : "Normal"
        };
        // Currency always goes through CurrencyCatalog.OrDefault, even when blank, with no local
        // default.
        row.Currency = CurrencyCatalog.OrDefault(row.Currency);
        row.CostCenterCode = string.IsNullOrWhiteSpace(row.CostCenterCode) ? null : row.CostCenterCode.Trim().ToUpperInvariant();
        row.Notes = string.IsNullOrWhiteSpace(row.Notes) ? null : row.Notes.Trim();
        row.Status = row.Status?.Trim().ToUpperInvariant() switch
        {
            "ONHOLD" or "ON_HOLD" or "HOLD" => "OnHold",
            "CLOSED" or "INACTIVE" => "Closed",
            _ => "Active"
        };
        // T&M, TIME and TIMEMATERIAL all collapse to TM. Anything else, including null, becomes
        // Fixed.
        row.BillingType = row.BillingType?.Trim().ToUpperInvariant() switch
        {
            "TM" or "T&M" or "TIME" or "TIMEMATERIAL" => "TM",
            "MILESTONE" => "Milestone",
            _ => "Fixed"
        };

        if (row.ContractValue < 0 || row.BudgetAmount < 0 || row.RevisedBudget < 0 || row.AdvanceAmount < 0)
            return Result.Fail("VALIDATION", "Project amounts cannot be negative.");
        // Both ends are inclusive, so 0 and 100 are accepted for retention and progress.
        if (row.RetentionPercent < 0 || row.RetentionPercent > 100 || row.ProgressPercent < 0 || row.ProgressPercent > 100)
            return Result.Fail("VALIDATION", "Percent values must be between 0 and 100.");
        if (row.EndDate is { } endDate && row.StartDate is { } startDate && endDate < startDate)
            return Result.Fail("VALIDATION", "Project end date cannot precede start date.");
        if (string.IsNullOrWhiteSpace(row.Code) || string.IsNullOrWhiteSpace(row.Name))
            return Result.Fail("VALIDATION", "Project code and name are required.");

        return Result.Ok();
    }
}
