/*
 * Rejects an Indian GST invoice unless the seller GSTIN matches the 15-character pattern and the
 * total is positive, throwing InvalidOperationException on the first failure.
 */
using System.Text.RegularExpressions;
using LanreRen.Core.EInvoice;

namespace LanreRen.Core.Compliance.India;

public static partial class IndiaGstinValidation
{
    private static readonly Regex Gstin = GstinRegex();

    public static void Validate(CanonicalEInvoice document)
    {
        // Trimming and upper-casing before matching let lowercase or padded input pass; null is
        // rejected before Trim is reached.
        if (string.IsNullOrWhiteSpace(document.SellerTaxId) ||
            !Gstin.IsMatch(document.SellerTaxId.Trim().ToUpperInvariant()))
            throw new InvalidOperationException("GSTN: Seller GSTIN (15 chars) is required.");
        if (document.Total <= 0)
            throw new InvalidOperationException("GSTN: Invoice total must be positive.");
    }

    [GeneratedRegex("^[0-9]{2}[A-Z]{5}[0-9]{4}[A-Z]{1}[1-9A-Z]{1}Z[0-9A-Z]{1}$")]
    private static partial Regex GstinRegex();
}
