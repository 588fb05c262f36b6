/*
 * Serializes an invoice into the compact JSON that EInvoicePhase2Support hashes for the ETA
 * authority, so any change to field names, their order or value formatting changes the resulting
 * hash.
 */
using System.Text.Json;

namespace LanreRen.Core.EInvoice;

public static class EtaDocumentBuilder
{
    private static readonly JsonSerializerOptions CanonicalJsonOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = false,
    };

    public static string BuildCanonicalJson(CanonicalEInvoice document)
    {
        return JsonSerializer.Serialize(new
        {
            documentType = document.DocumentKind,
            documentTypeVersion = "1.0",
            dateTimeIssued = (document.SignedAt ?? document.CreatedAt).UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ", global::System.Globalization.CultureInfo.InvariantCulture),
            activityCode = document.SellerActivityCode ?? "6920",
            internalId = document.InternalId,
            uuid = document.Uuid,
            issuer = new { type = "B", id = document.SellerTaxId ?? "", name = document.SellerName, address = document.SellerAddress },
            receiver = new { type = document.BuyerType, id = document.BuyerTaxId ?? "", name = document.BuyerName, address = document.BuyerAddress },
            itemData = Array.Empty<object>(),
            totalSales = document.Subtotal,
            totalDiscount = document.Discount,
            netAmount = document.Subtotal - document.Discount,
            taxTotals = new[] { new { taxType = document.TaxType, amount = document.Tax } },
            totalAmount = document.Total,
            extraDiscountAmount = document.ExtraDiscount,
            totalItemsDiscountAmount = 0m,
        }, CanonicalJsonOptions);
    }
}
