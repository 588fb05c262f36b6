/*
 * Builds printable ETA receipt and invoice models from domain data. BuildReceiptPrint combines a
 * commercial invoice, the company profile, module settings and a submission record.
 * BuildInvoicePrint maps a canonical e-invoice and reads its lines back out of the stored JSON
 * payload. Both return null until a UUID exists, and both render their QR URL to a PNG data URI
 * and reuse the same URL as the portal print link. Line parsing goes through TextValue and
 * DecimalValue, which fall back to null or zero for missing fields.
 */
using LanreRen.Core.Commercial;
using LanreRen.Core.Output;
using LanreRen.Core.Tenancy;
using System.Text.Json;

namespace LanreRen.Core.EInvoice.Eta;

public static class EtaLegalPrintBuilder
{
    public static EtaReceiptPrintModel? BuildReceiptPrint(
        CommercialInvoice invoice,
        Company company,
        EtaModuleSettings settings,
        EtaReceiptSubmissionRecord? submission,
        LanreRen.Core.Crm.Party? buyer)
    {
        // Without a submission UUID there is nothing to identify or encode in the QR, so the
        // caller gets null instead of a model.
        if (submission is null || string.IsNullOrWhiteSpace(submission.Uuid))
            return null;

        var profile = EtaCompanyProfile.From(company, settings);
        // A QR URL stored on the submission wins; only when it is blank is one rebuilt from UUID,
        // submission time, invoice total, the profile's Rin and the receipt environment.
        var qrUrl = string.IsNullOrWhiteSpace(submission.QrUrl)
            ? EtaQrEncoder.BuildShareUrl(submission.Uuid, submission.SubmittedAt, invoice.Total, profile.Rin, settings.ReceiptEnvironment)
            : submission.QrUrl!;

        // Description falls back to the product id text. TaxRate is scaled by 100, so a stored
        // 0.14 prints as 14.
        var lines = invoice.Lines.Select(l => new EtaReceiptPrintLine(
            l.Description ?? l.ProductId.ToString(),
            l.Quantity,
            l.UnitPrice,
            l.LineAmount,
            l.TaxAmount) { TaxRate = l.TaxRate * 100m }).ToList();

        // Status is fixed to "Valid", and the payment method becomes "C" when the invoice has
        // none.
        return new EtaReceiptPrintModel(
            "receipt",
            invoice.Number,
            profile.TradeName,
            profile.Rin,
            profile.BranchCode,
            settings.PosSerial,
            buyer?.Name,
            submission.Uuid,
            qrUrl,
            QrImageFactory.ToPngDataUri(qrUrl),
            invoice.Subtotal,
            invoice.TaxAmount,
            invoice.Total,
            submission.SubmittedAt,
            lines)
        {
            PaymentMethod = invoice.PaymentMethod ?? "C",
            SellerAddress = company.AddressLine,
            PortalPrintUrl = qrUrl,
            Status = "Valid"
        };
    }

    public static EtaInvoicePrintModel? BuildInvoicePrint(
        CanonicalEInvoice doc,
        Company company,
        string companyDisplayName)
    {
        if (string.IsNullOrWhiteSpace(doc.Uuid))
            return null;

        // The document's seller tax id comes first, then the company's, then an empty string, so
        // the non-nullable parameter never receives null.
        var tin = doc.SellerTaxId ?? company.TaxId ?? "";
        // Unlike the receipt path, the invoice QR is built from the UUID alone.
        var url = EtaQrEncoder.BuildVerificationUrl(doc.Uuid);
        var lines = ReadInvoiceLines(doc.PayloadJson);
        return new EtaInvoicePrintModel(
            doc.InternalId,
            companyDisplayName,
            tin,
            doc.BuyerName,
            doc.BuyerTaxId,
            doc.Uuid,
            url,
            QrImageFactory.ToPngDataUri(url),
            doc.Total,
            doc.Tax,
            doc.Status,
            doc.SubmittedAt)
        {
            SellerAddress = doc.SellerAddress,
            BuyerAddress = doc.BuyerAddress,
            ActivityCode = doc.SellerActivityCode ?? doc.ActivityCode,
            BranchCode = doc.SellerBranch,
            Subtotal = doc.Subtotal,
            Discount = doc.Discount + doc.ExtraDiscount,
            Lines = lines,
            PortalPrintUrl = url
        };
    }

    /// <summary>
    /// Returns an empty list for a blank payload, a missing or non-array invoiceLines, or JSON that
    /// fails to parse.
    /// </summary>
    private static IReadOnlyList<EtaReceiptPrintLine> ReadInvoiceLines(string? payloadJson)
    {
        if (string.IsNullOrWhiteSpace(payloadJson)) return Array.Empty<EtaReceiptPrintLine>();
        try
        {
            using var doc = JsonDocument.Parse(payloadJson);
            if (!doc.RootElement.TryGetProperty("invoiceLines", out var linesEl)
                || linesEl.ValueKind != JsonValueKind.Array)
                return Array.Empty<EtaReceiptPrintLine>();

            // ToList runs the lazy Select while the JsonDocument is still undisposed; deferring
            // enumeration past the using scope would read a disposed document.
            return linesEl.EnumerateArray().Select(line =>
            {
                // Only the first taxable item is read. A line with two taxable items reports just
                // the first amount and rate, and the rate is kept as stored, without the receipt
                // path's scaling by 100.
                var taxAmount = line.TryGetProperty("taxableItems", out var taxable)
                    && taxable.ValueKind == JsonValueKind.Array
                    && taxable.GetArrayLength() > 0
                        ? DecimalValue(taxable[0], "amount")
                        : 0m;
                var taxRate = line.TryGetProperty("taxableItems", out taxable)
                    && taxable.ValueKind == JsonValueKind.Array
                    && taxable.GetArrayLength() > 0
                        ? DecimalValue(taxable[0], "rate")
                        : 0m;
                // The unit price comes from unitValue.amountEGP, and is 0 when unitValue is
                // absent.
                var unitPrice = line.TryGetProperty("unitValue", out var unit)
                    ? DecimalValue(unit, "amountEGP")
                    : 0m;
                return new EtaReceiptPrintLine(
                    TextValue(line, "description") ?? "—",
                    DecimalValue(line, "quantity"),
                    unitPrice,
                    DecimalValue(line, "total"),
                    taxAmount)
                {
                    TaxRate = taxRate
                };
            }).ToList();
        }
        catch (JsonException)
        {
            return Array.Empty<EtaReceiptPrintLine>();
        }
    }

    private static string? TextValue(JsonElement element, string name)
        => element.TryGetProperty(name, out var child) ? child.GetString() : null;

    /// <summary>
    /// Yields 0 when the property is missing, is not a JSON number, or does not fit in a decimal.
    /// </summary>
    private static decimal DecimalValue(JsonElement element, string name)
        => element.TryGetProperty(name, out var child) && child.ValueKind == JsonValueKind.Number && child.TryGetDecimal(out var parsed)
            ? parsed
            : 0m;
}
