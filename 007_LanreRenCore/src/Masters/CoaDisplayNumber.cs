/*
 * Builds a seven-part, hyphen-joined display number for an account. Section and main come from the
 * parsed qualified code, falling back to 01 and 02. Fixed activity, cost center, project and
 * sub-account constants fill the remaining parts, and the local code's digits form the sub-main
 * part.
 */
namespace LanreRen.Core.Masters;

public static class CoaDisplayNumber
{
    public const string DefaultActivity = "003";
    public const string DefaultCostCenter = "001";
    public const string DefaultProject = "0001";
    public const string DefaultSubAccount = "000";

    public static string ForAccount(Account account)
        => ForCode(account.Code, account.LocalCode);

    public static string ForCode(string? qualifiedCode, string? localCode = null)
    {
        var section = "01";
        var main = "02";
        if (AccountNumbering.TryParse(qualifiedCode, out var sectionCode, out var mainCode, out _))
        {
            section = NumericSegment(sectionCode, 2, section);
            main = NumericSegment(mainCode, 2, main);
        }

        var local = AccountNumbering.LocalOf(localCode ?? qualifiedCode);
        // The sub-main part is eight digits wide if the local part has at least eight digits,
        // otherwise seven. For example, a local part of 12345 becomes 0012345.
        var width = local.Count(char.IsDigit) >= 8 ? 8 : 7;
        var subMain = NumericSegment(local, width, new('0', width));
        return string.Join('-', section, main, DefaultActivity, subMain, DefaultCostCenter, DefaultProject, DefaultSubAccount);
    }

    private static string NumericSegment(string? value, int width, string fallback)
    {
        var digits = new string((value ?? string.Empty).Where(char.IsDigit).ToArray());
        if (digits.Length == 0) return fallback;
        // Non-digits are dropped first. Short values are zero-padded on the left, and long values
        // keep only their rightmost digits, so "12345" at width 2 gives "45".
        return digits.Length <= width ? digits.PadLeft(width, '0') : digits[^width..];
    }
}
