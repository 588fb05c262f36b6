/*
 * Builds the legal print block for an invoice: authority label, tax IDs, status, phase, Arabic
 * header and footer text, and a QR payload with its PNG data URI. SA goes to the ZATCA branch,
 * which reads phase-2 artifacts stored in the payload JSON to extend its QR; EG goes to the ETA
 * branch, which builds a verification link; any other code or a null invoice yields an almost
 * empty block. ToPrintModel then flattens the block into camelCase keys for templates.
 */
using System.Text.Json;
using LanreRen.Core.Output;

namespace LanreRen.Core.EInvoice;

public sealed class LegalPrintBlock
{
    public string Profile { get; init; } = string.Empty;
    public string Phase { get; init; } = "1";
    public string CountryCode { get; init; } = string.Empty;
    public string Authority { get; init; } = string.Empty;
    public string SellerTaxId { get; init; } = string.Empty;
    public string BuyerTaxId { get; init; } = string.Empty;
    public string Uuid { get; init; } = string.Empty;
    public string SubmissionId { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    public string QrPayload { get; init; } = string.Empty;
    public string QrImageDataUri { get; init; } = string.Empty;
    public string HeaderLegal { get; init; } = string.Empty;
    public string FooterLegal { get; init; } = string.Empty;
    public bool ShowQr { get; init; }
}

public static class LegalPrintComposer
{
    public static LegalPrintBlock Compose(
        string? countryCode,
        CanonicalEInvoice? eInvoice,
        string companyName,
        DateTimeOffset invoiceDate)
    {
        // A null code becomes "", which is neither EG nor SA and so returns the empty block.
        var code = (countryCode ?? "").Trim().ToUpperInvariant();
        if (eInvoice is null || (code != "EG" && code != "SA"))
        {
            return Empty(code);
        }

        return code switch
        {
            "SA" => ComposeZatca(eInvoice, companyName, invoiceDate),
            "EG" => ComposeEta(eInvoice, invoiceDate),
            _ => Empty(code),
        };
    }

    private static LegalPrintBlock ComposeZatca(CanonicalEInvoice doc, string companyName, DateTimeOffset invoiceDate)
    {
        // The printed time falls back from SignedAt to SubmittedAt to the supplied invoice date.
        var timestamp = doc.SignedAt ?? doc.SubmittedAt ?? invoiceDate;
        var phase2 = ReadPhase2(doc.PayloadJson);
        // Tags 6 to 8 are appended only when readable phase-2 artifacts exist and the status is
        // exactly Signed, Submitted or Accepted; any other status gets the five-tag QR even with
        // stored artifacts. A seller name longer than 255 UTF-8 bytes makes the encoder throw out
        // of Compose.
        var qr = phase2 is not null && doc.Status is "Signed" or "Submitted" or "Accepted"
            ? ZatcaQrEncoder.EncodePhase1(
                string.IsNullOrWhiteSpace(doc.SellerName) ? companyName : doc.SellerName,
                doc.SellerTaxId ?? "",
                timestamp,
                doc.Total,
                doc.Tax,
                phase2.InvoiceHashHex,
                phase2.SignatureBase64,
                phase2.PublicKeyBase64)
            : ZatcaQrEncoder.EncodePhase1(
                string.IsNullOrWhiteSpace(doc.SellerName) ? companyName : doc.SellerName,
                doc.SellerTaxId ?? "",
                timestamp,
                doc.Total,
                doc.Tax);
        // Signed counts as phase 2 here, unlike the ETA branch, where only Submitted or Accepted
        // do.
        var phase = doc.Status is "Submitted" or "Accepted" ? "2" : doc.Status == "Signed" ? "2" : "1";

        // The QR image is generated regardless, but ShowQr is true only when the seller tax ID is
        // non-blank; a null tax ID prints as empty text in the header.
        return new LegalPrintBlock
        {
            Profile = "SA-ZATCA",
            Phase = phase,
            CountryCode = "SA",
            Authority = "هيئة الزكاة والضريبة والجمارك — ZATCA",
            SellerTaxId = doc.SellerTaxId ?? "",
            BuyerTaxId = doc.BuyerTaxId ?? "",
            Uuid = doc.Uuid ?? "",
            SubmissionId = doc.SubmissionId ?? "",
            Status = doc.Status,
            QrPayload = qr,
            QrImageDataUri = QrImageFactory.ToPngDataUri(qr),
            HeaderLegal = $"الرقم الضريبي للبائع: {doc.SellerTaxId} · المرحلة {phase}",
            FooterLegal = phase == "2"
                ? "فاتورة إلكترونية — تم الإبلاغ/الاعتماد وفق ZATCA (المرحلة الثانية)."
                : "فاتورة إلكترونية — QR المرحلة الأولى (توليد وختم محلي).",
            ShowQr = !string.IsNullOrWhiteSpace(doc.SellerTaxId),
        };
    }

    private static LegalPrintBlock ComposeEta(CanonicalEInvoice doc, DateTimeOffset invoiceDate)
    {
        // A missing UUID leaves the UUID blank and yields no QR, since there is no document to
        // verify yet.
        var uuid = doc.Uuid ?? "";
        var qr = string.IsNullOrWhiteSpace(uuid)
            ? ""
            : EtaQrEncoder.BuildPhase1Payload(uuid, doc.InternalId, doc.SellerTaxId ?? "");
        var phase = doc.Status is "Submitted" or "Accepted" ? "2" : "1";

        // ShowQr needs both a non-blank seller tax ID and a non-empty QR, and the image is skipped
        // entirely when there is no QR.
        return new LegalPrintBlock
        {
            Profile = "EG-ETA",
            Phase = phase,
            CountryCode = "EG",
            Authority = "مصلحة الضرائب المصرية — ETA",
            SellerTaxId = doc.SellerTaxId ?? "",
            BuyerTaxId = doc.BuyerTaxId ?? "",
            Uuid = uuid,
            SubmissionId = doc.SubmissionId ?? "",
            Status = doc.Status,
            QrPayload = qr,
            QrImageDataUri = qr.Length == 0 ? "" : QrImageFactory.ToPngDataUri(qr),
            HeaderLegal = $"رقم تسجيل البائع: {doc.SellerTaxId} · UUID: {uuid}",
            FooterLegal = phase == "2"
                ? "فاتورة إلكترونية — مُرسلة إلى ETA (المرحلة الثانية)."
                : "فاتورة إلكترونية — QR المرحلة الأولى (قبل الإرسال الحي).",
            ShowQr = !string.IsNullOrWhiteSpace(doc.SellerTaxId) && qr.Length != 0,
        };
    }

    /// <summary>
    /// Only CountryCode is set, so the caller still sees which code was asked for; every text field
    /// stays empty and Phase keeps its default "1".
    /// </summary>
    private static LegalPrintBlock Empty(string country) => new()
    {
        CountryCode = country,
        ShowQr = false,
    };

    /// <summary>
    /// A blank payload parses as "{}" with no "phase2" key; malformed JSON is caught, and a payload
    /// whose stored hash is blank also gives null.
    /// </summary>
    private static EInvoicePhase2Artifacts? ReadPhase2(string payloadJson)
    {
        try
        {
            using var doc = JsonDocument.Parse(string.IsNullOrWhiteSpace(payloadJson) ? "{}" : payloadJson);
            return EInvoicePhase2Support.TryRead(doc.RootElement, out var artifacts) ? artifacts : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// The QR keys differ from the property names: QrPayload becomes "qr" and QrImageDataUri
    /// becomes "qrUri".
    /// </summary>
    public static object ToPrintModel(LegalPrintBlock block) => new
    {
        profile = block.Profile,
        phase = block.Phase,
        countryCode = block.CountryCode,
        authority = block.Authority,
        sellerTaxId = block.SellerTaxId,
        buyerTaxId = block.BuyerTaxId,
        uuid = block.Uuid,
        submissionId = block.SubmissionId,
        status = block.Status,
        qr = block.QrPayload,
        qrUri = block.QrImageDataUri,
        headerLegal = block.HeaderLegal,
        footerLegal = block.FooterLegal,
        showQr = block.ShowQr,
    };
}
