/*
 * Rejects a UAE FTA document unless the seller TRN holds exactly 15 digits and the total is
 * positive, throwing on the first failure.
 */
using System.Text.RegularExpressions;
using LanreRen.Core.EInvoice;

namespace LanreRen.Core.Compliance.Uae;

public static partial class UaeFtaValidation
{
    private static readonly Regex Trn = TrnRegex();

    public static void Validate(CanonicalEInvoice document)
    {
        // Blankness is tested on the raw value, then every non-digit is dropped, so spaces or
        // dashes between the 15 digits are accepted.
        if (string.IsNullOrWhiteSpace(document.SellerTaxId) ||
            !Trn.IsMatch(DigitsOnly(document.SellerTaxId)))
            throw new InvalidOperationException("FTA: UAE TRN (15 digits) is required.");
        if (document.Total <= 0)
            throw new InvalidOperationException("FTA: Invoice total must be positive.");
    }

    private static string DigitsOnly(string v) =>
        new string((v ?? "").Where(char.IsDigit).ToArray());

    [GeneratedRegex("^\\d{15}$")]
    private static partial Regex TrnRegex();
}
