/*
 * Record of one employee's department, title and basic salary.
 */
namespace LanreRen.Core.Reporting;

public sealed record ReportEmployee(
    string Code,
    string Name,
    string Status,
    string Department,
    string JobTitle,
    decimal BasicSalary);
