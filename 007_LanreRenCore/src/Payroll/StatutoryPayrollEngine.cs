using LanreRen.BuildingBlocks;
using LanreRen.Core.Masters;

namespace LanreRen.Core.Payroll;

/// <summary>
/// Computes the employee's statutory social-insurance deduction of a pay slip by country: the
/// employee share rate applied to the basic salary, capped at the scheme's monthly contribution
/// ceiling.
/// </summary>
public static class StatutoryPayrollEngine
{
    /// <summary>Employee share (fraction), monthly insurable-salary ceiling and scheme name.</summary>
    public sealed record CountryRule(string CountryCode, string Scheme, decimal EmployeeRate, decimal MonthlyCeiling);

    public static readonly IReadOnlyDictionary<string, CountryRule> Rules =
        new Dictionary<string, CountryRule>(StringComparer.OrdinalIgnoreCase)
        {
            // GOSI annuities 9% + SANED 0.75%.
            ["SA"] = new("SA", "GOSI", 0.0975m, 45_000m),
            ["EG"] = new("EG", "NOSI", 0.11m, 14_500m),
            ["AE"] = new("AE", "GPSSA", 0.05m, 70_000m),
            ["KW"] = new("KW", "PIFSS", 0.105m, 2_750m),
            ["BH"] = new("BH", "SIO", 0.07m, 4_000m),
            ["OM"] = new("OM", "SPF", 0.07m, 3_000m),
            ["QA"] = new("QA", "GRSIA", 0.07m, 100_000m),
            ["JO"] = new("JO", "SSC", 0.075m, 5_000m),
        };

    /// <summary>The employee contribution for a basic salary under the rule, rounded to 2 places.</summary>
    public static decimal EmployeeContribution(CountryRule rule, decimal basicSalary)
        => decimal.Round(Math.Min(Math.Max(0m, basicSalary), rule.MonthlyCeiling) * rule.EmployeeRate, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Applies the statutory rule of the slip's country. With <paramref name="replaceDeductions"/>
    /// the deductions become the statutory contribution; otherwise the deductions already on the
    /// slip are kept as entered (so applying twice never deducts twice). Net pay is then basic +
    /// allowances − deductions, and CalcEngine names the scheme, e.g. "STATUTORY:SA-GOSI".
    /// </summary>
    public static Result Apply(PayrollSlip slip, bool replaceDeductions)
    {
        var country = (slip.CountryCode ?? string.Empty).Trim().ToUpperInvariant();
        if (!Rules.TryGetValue(country, out var rule))
            return Result.Fail("VALIDATION", $"No statutory payroll rules for country '{country}'.");
        if (slip.BasicSalary < 0 || slip.Allowances < 0)
            return Result.Fail("VALIDATION", "Salary amounts cannot be negative.");

        if (replaceDeductions)
            slip.Deductions = EmployeeContribution(rule, slip.BasicSalary);

        slip.NetPay = slip.BasicSalary + slip.Allowances - slip.Deductions;
        slip.CalcEngine = $"STATUTORY:{rule.CountryCode}-{rule.Scheme}";
        return Result.Ok();
    }
}
