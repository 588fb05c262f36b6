/*
 * Turns a monetary amount into cheque-style wording in Arabic or English. Format rounds the
 * absolute value to two decimals and splits it into whole and fractional units. It hands the whole
 * part to the recursive Arabic or English speller, which reads the ones and tens tables and
 * returns an empty string for zero; Format then substitutes the zero word. Currency names come
 * from the code, and unknown codes fall back to the Egyptian pound wording.
 */
namespace LanreRen.Core.Commercial;

public static class AmountInWords
{
    private static readonly string[] ArOnes =
    {
        "", "واحد", "اثنان", "ثلاثة", "أربعة", "خمسة", "ستة", "سبعة", "ثمانية", "تسعة", "عشرة",
        "أحد عشر", "اثنا عشر", "ثلاثة عشر", "أربعة عشر", "خمسة عشر", "ستة عشر", "سبعة عشر", "ثمانية عشر", "تسعة عشر",
    };

    /// <summary>
    /// Indexed by the tens digit; slots 0 and 1 stay empty because values below 20 are read from
    /// the ones table.
    /// </summary>
    private static readonly string[] ArTens =
    {
        "", "", "عشرون", "ثلاثون", "أربعون", "خمسون", "ستون", "سبعون", "ثمانون", "تسعون",
    };

    private static readonly string[] EnOnes =
    {
        "", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten",
        "Eleven", "Twelve", "Thirteen", "Fourteen", "Fifteen", "Sixteen", "Seventeen", "Eighteen", "Nineteen",
    };

    private static readonly string[] EnTens =
    {
        "", "", "Twenty", "Thirty", "Forty", "Fifty", "Sixty", "Seventy", "Eighty", "Ninety",
    };

    /// <summary>
    /// The sign is discarded, so -5 and 5 give the same words. currency must be non-null. A null,
    /// blank or "ar"-prefixed locale selects Arabic; anything else selects English. Example:
    /// 1234.567 USD in English rounds to 1234.57 (major 1234, minor 57) and yields "One Thousand
    /// Two Hundred Thirty-Four US Dollar and 57/100 cent only".
    /// </summary>
    public static string Format(decimal amount, string currency, string locale = "ar")
    {
        var rounded = decimal.Round(Math.Abs(amount), 2, MidpointRounding.AwayFromZero);
        var major = (long)decimal.Truncate(rounded);
        // Rounding first keeps this product whole, so the int cast loses nothing; 0.995 rounds
        // away from zero to 1.00, giving major 1 and minor 0.
        var minor = (int)((rounded - major) * 100);
        var arabic = string.IsNullOrWhiteSpace(locale) || locale.StartsWith("ar", StringComparison.OrdinalIgnoreCase);
        var majorName = currency.ToUpperInvariant() switch
        {
            "SAR" => arabic ? "ريال سعودي" : "Saudi Riyal",
            "AED" => arabic ? "درهم إماراتي" : "UAE Dirham",
            "USD" => arabic ? "دولار أمريكي" : "US Dollar",
            "EUR" => arabic ? "يورو" : "Euro",
            _ => arabic ? "جنيه مصري" : "Egyptian Pound",
        };
        // SAR and AED share one subunit word and USD and EUR another; every other code, unknown
        // ones included, gets the piastre word.
        var minorName = currency.ToUpperInvariant() is "SAR" or "AED"
            ? arabic ? "هللة" : "halala"
            : currency.ToUpperInvariant() is "USD" or "EUR"
                ? arabic ? "سنت" : "cent"
                : arabic ? "قرش" : "piastre";
        var majorText = arabic ? Arabic(major) : English(major);
        if (string.IsNullOrWhiteSpace(majorText))
        {
            majorText = arabic ? "صفر" : "Zero";
        }

        var minorText = minor == 0
            ? arabic ? "فقط لا غير" : "only"
            : arabic ? $"و {minor:00} {minorName} فقط لا غير" : $"and {minor:00}/100 {minorName} only";
        return arabic ? $"{majorText} {majorName} {minorText}" : $"{majorText} {majorName} {minorText}";
    }

    private static string Arabic(long value)
    {
        if (value == 0)
        {
            return "";
        }

        if (value < 20)
        {
            return ArOnes[value];
        }

        if (value < 100)
        {
            var ones = value % 10;
            var tens = value / 10;
            // Arabic reads the unit first, then "و" and the tens word, so 21 becomes the word for
            // one followed by the word for twenty.
            return ones == 0 ? ArTens[tens] : ArOnes[ones] + " و" + ArTens[tens];
        }

        if (value < 1_000)
        {
            var hundredsPart = value / 100;
            var rest = Arabic(value % 100);
            var unit = hundredsPart == 1 ? "مائة" : hundredsPart == 2 ? "مائتان" : ArOnes[hundredsPart] + "مائة";
            return string.IsNullOrEmpty(rest) ? unit : unit + " و" + rest;
        }

        if (value < 1_000_000)
        {
            var thousandsPart = value / 1000;
            var rest = Arabic(value % 1000);
            // Counts of 1 and 2 have their own forms, 3 to 10 take the plural thousands word, and
            // 11 or more take the singular one.
            var unit = thousandsPart == 1 ? "ألف" : thousandsPart == 2 ? "ألفان" : thousandsPart <= 10 ? Arabic(thousandsPart) + " آلاف" : Arabic(thousandsPart) + " ألف";
            return string.IsNullOrEmpty(rest) ? unit : unit + " و" + rest;
        }

        // Values from a million up split into a millions count and a remainder, each spelled
        // recursively, so 2,000,000,000 reads as the words for 2000 plus the million word.
        var head = value / 1_000_000;
        var suffix = Arabic(value % 1_000_000);
        var millions = head == 1 ? "مليون" : Arabic(head) + " مليون";
        return string.IsNullOrEmpty(suffix) ? millions : millions + " و" + suffix;
    }

    private static string English(long value)
    {
        if (value == 0)
        {
            return "";
        }

        if (value < 20)
        {
            return EnOnes[value];
        }

        if (value < 100)
        {
            var ones = value % 10;
            return ones == 0 ? EnTens[value / 10] : EnTens[value / 10] + "-" + EnOnes[ones];
        }

        if (value < 1_000)
        {
            var rest = English(value % 100);
            return string.IsNullOrEmpty(rest) ? EnOnes[value / 100] + " Hundred" : EnOnes[value / 100] + " Hundred " + rest;
        }

        if (value < 1_000_000)
        {
            var rest = English(value % 1000);
            // English(12005) gives "Twelve Thousand Five", because the thousands count and the
            // remainder are spelled separately.
            return string.IsNullOrEmpty(rest) ? English(value / 1000) + " Thousand" : English(value / 1000) + " Thousand " + rest;
        }

        var suffix = English(value % 1_000_000);
        return string.IsNullOrEmpty(suffix) ? English(value / 1_000_000) + " Million" : English(value / 1_000_000) + " Million " + suffix;
    }
}
