/*
 * Rejects a Mexican CFDI document unless the seller RFC fits the pattern and the total is
 * positive, throwing on the first failure.
 */
using System.Text.RegularExpressions;
using LanreRen.Core.EInvoice;

namespace LanreRen.Core.Compliance.Mexico;

public static partial class MexicoSatValidation
{
    private static readonly Regex Rfc = RfcRegex();

    public static void Validate(CanonicalEInvoice document)
    {
        if (string.IsNullOrWhiteSpace(document.SellerTaxId) ||
            !Rfc.IsMatch(document.SellerTaxId.Trim().ToUpperInvariant()))
            throw new InvalidOperationException("SAT CFDI: Seller RFC (12–13 chars) is required.");
        if (document.Total <= 0)
            throw new InvalidOperationException("SAT CFDI: Invoice total must be positive.");
    }

    /// <summary>
    /// Three or four letters (including &amp; and Ñ), six digits and three alphanumerics give 12 or
    /// 13 characters; input is trimmed and upper-cased first.
    /// </summary>
    [GeneratedRegex("^[A-Z&Ñ]{3,4}[0-9]{6}[A-Z0-9]{3}$")]
    private static partial Regex RfcRegex();
}
