/*
 * Builds a flat anonymous model of company details for print templates, in which every string
 * field is non-null. ToModel first picks fallbacks with FirstNonEmpty and builds an address with
 * ComposeAddress. It then builds a subtitle line and an identity line with Join, and picks header
 * and footer texts from these. The useInvoiceFooterAsPageFooter flag decides which footer text
 * fills the page footer and which fills the inline block. The helpers keep no state, so calls are
 * independent.
 */
using System.Linq;

namespace LanreRen.Core.Output;

public static class CompanyPrintBranding
{
    public static object ToModel(
        string? name,
        string? localName,
        string? shortName,
        string? code,
        string? countryCode,
        string? currencyCode,
        string? taxId,
        string? phone,
        string? email,
        string? website,
        string? addressLine,
        string? city,
        string? printHeaderTitle = null,
        string? printHeaderSubtitle = null,
        string? printFooter = null,
        string? logoDataUri = null,
        string? district = null,
        string? street = null,
        string? buildingNo = null,
        string? postalCode = null,
        string? poBox = null,
        string? shortAddress = null,
        string? commercialRegistrationNumber = null,
        string? invoicePrintFooter = null,
        bool useInvoiceFooterAsPageFooter = false)
    {
        // The local name falls back to the name and then to the code, and is trimmed. It becomes
        // "" only when all three are blank.
        var resolvedLocalName = FirstNonEmpty(localName, name, code) ?? "";
        var composedAddress = ComposeAddress(addressLine, buildingNo, street, district, city, postalCode, poBox, shortAddress);
        // Blank parts are dropped and the rest are joined with " · ". The result is used only when
        // no explicit printHeaderSubtitle is given.
        var subtitleLine = Join(
            composedAddress,
            city,
            string.IsNullOrWhiteSpace(countryCode) ? null : countryCode.Trim().ToUpperInvariant(),
            string.IsNullOrWhiteSpace(phone) ? null : $"هاتف: {phone.Trim()}",
            string.IsNullOrWhiteSpace(taxId) ? null : $"ضريبي: {taxId.Trim()}",
            string.IsNullOrWhiteSpace(commercialRegistrationNumber) ? null : $"س.ت: {commercialRegistrationNumber.Trim()}",
            string.IsNullOrWhiteSpace(shortAddress) ? null : shortAddress.Trim(),
            string.IsNullOrWhiteSpace(email) ? null : email.Trim(),
            string.IsNullOrWhiteSpace(website) ? null : website.Trim());
        // Short identity line with unlabelled tax id and phone. It is the last-resort page footer
        // when no footer text is configured.
        var identityLine = Join(
            resolvedLocalName,
            string.IsNullOrWhiteSpace(taxId) ? null : taxId.Trim(),
            string.IsNullOrWhiteSpace(commercialRegistrationNumber) ? null : $"س.ت {commercialRegistrationNumber.Trim()}",
            string.IsNullOrWhiteSpace(phone) ? null : phone.Trim(),
            composedAddress,
            string.IsNullOrWhiteSpace(city) ? null : city.Trim());
        var inlineFooter = string.IsNullOrWhiteSpace(printFooter) ? null : printFooter.Trim();
        var invoiceFooter = string.IsNullOrWhiteSpace(invoicePrintFooter) ? null : invoicePrintFooter.Trim();
        // The document footer prefers the invoice footer and then the plain footer. It stays null
        // when both are blank, which drives documentFooterEmpty.
        var defaultPageFooterDoc = FirstNonEmpty(invoiceFooter, inlineFooter);
        var defaultPageFooterErp = FirstNonEmpty(inlineFooter, identityLine) ?? "";
        var defaultPageFooterInvoice = FirstNonEmpty(invoiceFooter, inlineFooter, identityLine) ?? "";
        // Example: invoicePrintFooter "Thanks", printFooter blank and the flag true give "Thanks"
        // for both the page and block footers. With the flag false, the page footer becomes the
        // identity line, the block footer is null and hasInlineFooter is false.
        var pageFooterText = useInvoiceFooterAsPageFooter ? defaultPageFooterInvoice : defaultPageFooterErp;
        var blockFooter = useInvoiceFooterAsPageFooter ? defaultPageFooterDoc : inlineFooter;
        // Raw inputs are passed through untrimmed, with null mapped to "". registrationNumber and
        // crNumber carry the same value under two keys.
        return new
        {
            name = name ?? "",
            localName = resolvedLocalName,
            shortName = shortName ?? "",
            code = code ?? "",
            countryCode = countryCode ?? "",
            currencyCode = currencyCode ?? "",
            taxId = taxId ?? "",
            registrationNumber = commercialRegistrationNumber ?? "",
            crNumber = commercialRegistrationNumber ?? "",
            phone = phone ?? "",
            email = email ?? "",
            website = website ?? "",
            addressLine = composedAddress ?? "",
            city = city ?? "",
            district = district ?? "",
            street = street ?? "",
            buildingNo = buildingNo ?? "",
            postalCode = postalCode ?? "",
            poBox = poBox ?? "",
            shortAddress = shortAddress ?? "",
            logoDataUri = logoDataUri ?? "",
            printHeaderTitle = FirstNonEmpty(printHeaderTitle, resolvedLocalName) ?? "",
            printHeaderSubtitle = FirstNonEmpty(printHeaderSubtitle, subtitleLine) ?? "",
            printFooter = pageFooterText,
            invoicePrintFooter = defaultPageFooterInvoice,
            inlineFooterEmpty = string.IsNullOrWhiteSpace(blockFooter),
            hasInlineFooter = !string.IsNullOrWhiteSpace(blockFooter),
            inlineFooter = blockFooter ?? "",
            documentFooterEmpty = string.IsNullOrWhiteSpace(defaultPageFooterDoc),
            hasInvoicePrintFooter = !string.IsNullOrWhiteSpace(defaultPageFooterDoc),
            documentFooter = defaultPageFooterDoc ?? "",
        };
    }

    /// <summary>
    /// An explicit addressLine wins outright. Otherwise a building/street/district line is joined
    /// with an Arabic comma, and a city/postal/PO box/short address line is joined with " · ".
    /// Example: building "12", street "King Rd" and city "Riyadh" give "مبنى 12، King Rd · Riyadh".
    /// Null is returned when every part is blank.
    /// </summary>
    public static string? ComposeAddress(
        string? addressLine,
        string? buildingNo = null,
        string? street = null,
        string? district = null,
        string? city = null,
        string? postalCode = null,
        string? poBox = null,
        string? shortAddress = null)
    {
        if (!string.IsNullOrWhiteSpace(addressLine))
            return addressLine.Trim();

        var line1Parts = new System.Collections.Generic.List<string>();
        if (!string.IsNullOrWhiteSpace(buildingNo))
            line1Parts.Add($"مبنى {buildingNo.Trim()}");
        if (!string.IsNullOrWhiteSpace(street))
            line1Parts.Add(street.Trim());
        if (!string.IsNullOrWhiteSpace(district))
            line1Parts.Add(district.Trim());
        var line1 = line1Parts.Count > 0 ? string.Join("، ", line1Parts) : null;

        var line2 = Join(
            city,
            string.IsNullOrWhiteSpace(postalCode) ? null : postalCode.Trim(),
            string.IsNullOrWhiteSpace(poBox) ? null : $"ص.ب {poBox.Trim()}",
            string.IsNullOrWhiteSpace(shortAddress) ? null : shortAddress.Trim());

        // Join returns "" rather than null when both lines are null. FirstNonEmpty turns that case
        // into null.
        return FirstNonEmpty(Join(line1, line2), line1, line2);
    }

    /// <summary>
    /// Returns the first argument that is not null or whitespace, trimmed, or null when there is
    /// none. Argument order sets the priority.
    /// </summary>
    private static string? FirstNonEmpty(params string?[] values)
    {
        foreach (var value in values)
            if (!string.IsNullOrWhiteSpace(value))
                return value.Trim();
        return null;
    }

    /// <summary>
    /// Skips null and whitespace parts, trims the rest and separates them with " · ". The result is
    /// never null, and it is "" when nothing remains.
    /// </summary>
    private static string Join(params string?[] parts) =>
        string.Join(" · ", parts.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p!.Trim()));
}
