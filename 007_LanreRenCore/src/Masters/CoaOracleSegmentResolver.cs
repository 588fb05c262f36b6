/*
 * Turns an account into Oracle flexfield segment values. ApplyOracleFlexfieldSegments does nothing
 * unless CoaSegmentEngine.UsesOracleFlexfield accepts the template. Otherwise it writes
 * account_type, account_group, main_account and sub_account into the given dictionary. Main and
 * sub come from SplitMainSub on the dictionary's natural_account, or on the account's natural code
 * when that key is missing. It then removes natural_account unless the template has an active
 * segment with that code.
 */
namespace LanreRen.Core.Masters;

/// <summary>
/// يحوّل حقول الحساب إلى قيم أعمدة Oracle Flexfield حسب قالب COA.
/// </summary>
public static class CoaOracleSegmentResolver
{
    /// <summary>
    /// The input is trimmed and upper-cased, so " revenue " maps to "04". Null or unrecognised
    /// types map to "01", the same as ASSET.
    /// </summary>
    public static string TypeCode(string? accountType)
        => accountType?.Trim().ToUpperInvariant() switch
        {
            "ASSET" => "01",
            "LIABILITY" => "02",
            "EQUITY" => "03",
            "INCOME" or "REVENUE" => "04",
            "EXPENSE" or "COGS" or "COSTOFSALES" => "05",
            _ => "01",
        };

    /// <summary>الرقم الطبيعي أو المحلي → حساب رئيسي 3 خانات + حساب فرعي 4 خانات.</summary>
    public static MainSubSplit SplitMainSub(string? naturalOrLocal)
    {
        // StripSeparators drops "-" too, so the dash split below looks at the trimmed input.
        var raw = (naturalOrLocal ?? string.Empty).Trim();
        var digits = CoaDimensionRegistry.StripSeparators(raw);
        if (string.IsNullOrWhiteSpace(digits))
        {
            return new MainSubSplit("000", "0000");
        }

        // A dash that is neither first nor last splits on the first dash. "110-25" gives main
        // "110" and sub "0025"; "1-10-01" gives main "001" and sub "1001".
        var dash = raw.IndexOf('-', StringComparison.Ordinal);
        if (dash > 0 && dash < raw.Length - 1)
        {
            return new MainSubSplit(
                PadMain(raw[..dash]),
                PadSub(raw[(dash + 1)..]));
        }

        // Longer all-digit codes keep the last four digits as the sub part. "11010001" gives main
        // "110" and sub "0001"; "12345" gives main "001" and sub "2345".
        if (digits.All(char.IsDigit) && digits.Length > 4)
        {
            return new MainSubSplit(
                PadMain(digits[..^4]),
                PadSub(digits[^4..]));
        }

        // Codes of four digits or fewer have no sub part: "1101" gives main "110" and sub "0000".
        return new MainSubSplit(PadMain(digits), "0000");
    }

    /// <summary>مجموعة COA (2 خانة) = أول خانتين من الحساب الأب، وإلا من الحساب نفسه، وإلا 01.</summary>
    public static string GroupCode(Account account, IReadOnlyDictionary<Guid, Account>? byId)
    {
        // The group is the first two digits of the parent's code, so parent "1-10" gives "11". If
        // there is no parent or it has fewer than two digits, the account's own code is used, then
        // "01".
        if (byId is not null && account.ParentId is { } parentId && byId.TryGetValue(parentId, out var parent))
        {
            var raw = AccountNumbering.NaturalCode(parent);
            if (!string.IsNullOrWhiteSpace(raw))
            {
                var prefix = new string(raw.Where(char.IsDigit).Take(2).ToArray());
                if (prefix.Length == 2)
                {
                    return prefix;
                }
            }
        }

        var own = new string(AccountNumbering.NaturalCode(account).Where(char.IsDigit).Take(2).ToArray());
        return own.Length == 2 ? own : "01";
    }

    public static void ApplyOracleFlexfieldSegments(
        IDictionary<string, string> values,
        IReadOnlyList<CoaSegmentDefinition> segments,
        Account account,
        IReadOnlyDictionary<Guid, Account>? accountsById)
    {
        if (!CoaSegmentEngine.UsesOracleFlexfield(segments))
        {
            return;
        }

        // A natural_account entry already in the dictionary wins even when empty; an empty value
        // splits to "000" and "0000".
        var natural = values.TryGetValue("natural_account", out var nat) ? nat : AccountNumbering.NaturalCode(account);
        var split = SplitMainSub(natural);

        values["account_type"] = TypeCode(account.Type);
        values["account_group"] = GroupCode(account, accountsById);
        values["main_account"] = split.Main;
        values["sub_account"] = split.Sub;

        // لا نُبقي natural_account إن لم يكن مقطعاً فعّالاً في قالب COA.
        var naturalDef = segments.FirstOrDefault(s =>
            string.Equals(s.Code, "natural_account", StringComparison.OrdinalIgnoreCase)
            && string.Equals(s.Status, "Active", StringComparison.OrdinalIgnoreCase));
        if (naturalDef is null)
        {
            values.Remove("natural_account");
        }
    }

    private static string PadMain(string raw)
    {
        var digits = new string(raw.Where(char.IsDigit).ToArray());
        if (digits.Length == 0)
        {
            digits = raw.Trim();
        }

        // The main part keeps the first three digits, whereas PadSub keeps the last four. "123456"
        // gives main "123" through this path.
        return digits.Length >= 3 ? digits[..3] : digits.PadLeft(3, '0');
    }

    private static string PadSub(string raw)
    {
        var digits = new string(raw.Where(char.IsDigit).ToArray());
        if (digits.Length == 0)
        {
            digits = raw.Trim();
        }

        // Four or more digits keep the trailing four, so "123456" gives "3456"; shorter input is
        // zero-padded on the left.
        return digits.Length < 4 ? digits.PadLeft(4, '0') : digits[^4..];
    }

    public sealed record MainSubSplit(string Main, string Sub);
}
