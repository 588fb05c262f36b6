/*
 * Writes a minimal UBL invoice as an XML string by appending text to a StringBuilder: header
 * fields, optional chain references, seller and buyer parties, monetary totals and the tax amount.
 * EInvoicePhase2Support hashes the single-argument form's output for ZATCA, so any change to
 * element order, spacing or formatting changes the stored hash.
 */
using System.Security;
using System.Text;

namespace LanreRen.Core.EInvoice;

public static class ZatcaUblBuilder
{
    /// <summary>
    /// Passes no counter and no previous hash, so neither chain reference is written.
    /// </summary>
    public static string Build(CanonicalEInvoice document) => Build(document, null, null);

    /// <summary>
    /// Same invoice with the ZATCA chain references: the invoice counter (ICV) and the previous
    /// invoice hash (PIH), each written as an additional document reference when given.
    /// </summary>
    public static string Build(CanonicalEInvoice document, long? icv, string? previousInvoiceHashBase64)
    {
        // Date and time are taken in the DateTimeOffset's own offset, not converted to UTC as the
        // ETA builder's issue time is.
        var issueDate = (document.SignedAt ?? document.CreatedAt).ToString("yyyy-MM-dd", global::System.Globalization.CultureInfo.InvariantCulture);
        var issueTime = (document.SignedAt ?? document.CreatedAt).ToString("HH:mm:ss", global::System.Globalization.CultureInfo.InvariantCulture);
        // Without a Uuid a fresh hyphenated GUID is made on each call, so two builds of the same
        // invoice differ in UUID and in hash.
        var uuid = document.Uuid ?? Guid.NewGuid().ToString();

        var sb = new StringBuilder();
        // No whitespace is written between elements, and all elements sit unprefixed in the
        // default UBL invoice namespace.
        sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
        sb.Append("<Invoice xmlns=\"urn:oasis:names:specification:ubl:schema:xsd:Invoice-2\">");
        sb.Append($"<ID>{Escape(document.InternalId)}</ID>");
        sb.Append($"<UUID>{Escape(uuid)}</UUID>");
        sb.Append($"<IssueDate>{issueDate}</IssueDate>");
        sb.Append($"<IssueTime>{issueTime}</IssueTime>");
        sb.Append($"<DocumentCurrencyCode>{Escape(document.Currency)}</DocumentCurrencyCode>");
        // The counter is written with invariant culture, e.g. 42 becomes "42"; a null counter
        // writes nothing.
        if (icv is { } counter)
            sb.Append($"<AdditionalDocumentReference><ID>ICV</ID><UUID>{counter.ToString(global::System.Globalization.CultureInfo.InvariantCulture)}</UUID></AdditionalDocumentReference>");
        if (!string.IsNullOrWhiteSpace(previousInvoiceHashBase64))
            sb.Append($"<AdditionalDocumentReference><ID>PIH</ID><Attachment><EmbeddedDocumentBinaryObject mimeCode=\"text/plain\">{Escape(previousInvoiceHashBase64)}</EmbeddedDocumentBinaryObject></Attachment></AdditionalDocumentReference>");
        sb.Append("<AccountingSupplierParty><Party><PartyTaxScheme><CompanyID>");
        sb.Append(Escape(document.SellerTaxId ?? ""));
        sb.Append("</CompanyID></PartyTaxScheme><PartyLegalEntity><RegistrationName>");
        sb.Append(Escape(document.SellerName));
        sb.Append("</RegistrationName></PartyLegalEntity></Party></AccountingSupplierParty>");
        sb.Append("<AccountingCustomerParty><Party><PartyLegalEntity><RegistrationName>");
        sb.Append(Escape(document.BuyerName));
        sb.Append("</RegistrationName></PartyLegalEntity></Party></AccountingCustomerParty>");
        sb.Append("<LegalMonetaryTotal>");
        // TaxExclusiveAmount is Subtotal minus Discount, e.g. 200 − 20 gives "180.00", while
        // TaxInclusiveAmount and PayableAmount both carry Total.
        sb.Append($"<TaxExclusiveAmount>{Format(document.Subtotal - document.Discount)}</TaxExclusiveAmount>");
        sb.Append($"<TaxInclusiveAmount>{Format(document.Total)}</TaxInclusiveAmount>");
        sb.Append($"<PayableAmount>{Format(document.Total)}</PayableAmount>");
        sb.Append("</LegalMonetaryTotal>");
        sb.Append("<TaxTotal><TaxAmount>");
        sb.Append(Format(document.Tax));
        sb.Append("</TaxAmount></TaxTotal>");
        sb.Append("</Invoice>");
        return sb.ToString();
    }

    private static string Format(decimal value) =>
        value.ToString("0.00", global::System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// SecurityElement.Escape replaces &lt;, &gt;, &amp;, " and ' with XML entities; a null value
    /// becomes an empty string.
    /// </summary>
    private static string Escape(string value) => SecurityElement.Escape(value ?? "") ?? "";
}
