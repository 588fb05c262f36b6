/*
 * Cleans and validates employee master rows in place. Text fields are trimmed with blanks turned
 * into null, cost center and IBAN are upper-cased, pay frequency defaults to Monthly and salary
 * currency to SAR. Status collapses to Active, OnLeave or Terminated. Validation runs only after
 * all normalization, so a rejected row is still modified.
 */
using System;
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Masters;

public static class EmployeeRules
{
    public static Result Normalize(Employee row)
    {
        row.Code = row.Code.Trim();
        row.Name = row.Name.Trim();
        row.NameEn = Blank(row.NameEn);
        row.Gender = Blank(row.Gender);
        row.NationalId = Blank(row.NationalId);
        row.Nationality = Blank(row.Nationality);
        row.MaritalStatus = Blank(row.MaritalStatus);
        row.EmploymentType = Blank(row.EmploymentType);
        row.JobTitle = Blank(row.JobTitle);
        row.JobGrade = Blank(row.JobGrade);
        row.Department = Blank(row.Department);
        row.WorkLocation = Blank(row.WorkLocation);
        row.CostCenterCode = Blank(row.CostCenterCode)?.ToUpperInvariant();
        row.PayFrequency = Blank(row.PayFrequency) ?? "Monthly";
        // A blank currency becomes SAR directly, and any other value goes through
        // CurrencyCatalog.OrDefault.
        row.SalaryCurrency = string.IsNullOrWhiteSpace(row.SalaryCurrency) ? "SAR" : CurrencyCatalog.OrDefault(row.SalaryCurrency);
        row.BankName = Blank(row.BankName);
        row.BankIban = Blank(row.BankIban)?.ToUpperInvariant();
        row.Phone = Blank(row.Phone);
        row.Email = Blank(row.Email);
        row.AddressLine = Blank(row.AddressLine);
        row.EmergencyContact = Blank(row.EmergencyContact);
        row.EmergencyPhone = Blank(row.EmergencyPhone);
        row.Notes = Blank(row.Notes);
        // An unrecognized or missing status is treated as Active.
        row.Status = row.Status?.Trim().ToUpperInvariant() switch
        {
            "ONLEAVE" or "LEAVE" => "OnLeave",
            "TERMINATED" or "INACTIVE" => "Terminated",
            _ => "Active"
        };

        if (row.BasicSalary < 0) return Result.Fail("VALIDATION", "Basic salary cannot be negative.");
        // Date-order checks run only when both dates are present, and equal dates pass.
        if (row.TerminationDate is { } term && row.HireDate is { } hire && term < hire)
            return Result.Fail("VALIDATION", "Termination date cannot precede hire date.");
        if (row.ProbationEndDate is { } prob && row.HireDate is { } hireDate && prob < hireDate)
            return Result.Fail("VALIDATION", "Probation end cannot precede hire date.");
        // Required fields are checked after trimming, so a whitespace-only code or name fails.
        if (string.IsNullOrWhiteSpace(row.Code) || string.IsNullOrWhiteSpace(row.Name))
            return Result.Fail("VALIDATION", "Employee code and name are required.");

        return Result.Ok();
    }

    static string? Blank(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
