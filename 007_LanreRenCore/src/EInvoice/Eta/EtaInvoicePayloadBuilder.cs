/*
 * Builds the invoice as nested string-keyed dictionaries and lists, ready for JSON serialization
 * and hashing. Build walks the commercial invoice's lines in LineNo order and turns each into a
 * line entry with amounts rounded to two places. It then wraps those lines with issuer, receiver
 * and header totals taken from the canonical document, the invoice and the company profile.
 * BuildAddress and BuildReceiverAddress supply the two address blocks. Every nested object is a
 * Dictionary<string, object?> and every array a List<object?>, which are the shapes
 * EtaJsonCanonicalizer sorts recursively.
 */
using System.Globalization;
using System.Text.Json;
using LanreRen.Core.Commercial;
using LanreRen.Core.Crm;
using LanreRen.Core.Localization;

namespace LanreRen.Core.EInvoice.Eta;

public static class EtaInvoicePayloadBuilder
{
    public static Dictionary<string, object?> Build(CanonicalEInvoice document, CommercialInvoice invoice, Party party, EtaCompanyProfile company, string? effectiveTaxId = null)
    {
        // The issuer id comes from effectiveTaxId when it has non-whitespace text, else from the
        // company's Rin, and the same value is built into every itemCode.
        var taxId = string.IsNullOrWhiteSpace(effectiveTaxId) ? company.Rin : effectiveTaxId;
        // The issue time is the signing time when set, otherwise the creation time, converted to
        // UTC.
        var issued = (document.SignedAt ?? document.CreatedAt).UtcDateTime;
        // A time later than the clock is pulled back to five seconds before now, so the payload
        // never carries a future issue time; a past time passes through unchanged.
        if (issued > DateTime.UtcNow) issued = DateTime.UtcNow.AddSeconds(-5);
        var lines = new List<object?>();
        var lineNo = 0;
        foreach (var line in invoice.Lines.OrderBy(l => l.LineNo))
        {
            // lineNo counts positions after sorting, starting at 1, so it can differ from
            // line.LineNo when stored numbers skip or repeat; itemCode uses the position and
            // internalCode the stored number, so position 3 gives an itemCode ending in -00003.
            lineNo++;
            // Net is rounded to two places here and sent with those places: 2 × 10.755 − 1
            // = 20.51, sent as 20.51.
            var net = decimal.Round((line.Quantity * line.UnitPrice) - line.DiscountAmount, 2, MidpointRounding.AwayFromZero);
            var tax = decimal.Round(line.TaxAmount, 2, MidpointRounding.AwayFromZero);
            // gross adds two amounts that are already rounded, so it stays at two places: net
            // 20.51 plus tax 2.87 gives 23.38.
            var gross = net + tax;
            // Rates up to 1 are read as fractions and scaled to percent, and larger ones are read
            // as percent; both are truncated to an int, so 0.14 gives 14, 0.145 gives 14, 14.5
            // gives 14 and exactly 1 gives 100.
            var taxRate = line.TaxRate <= 1m ? (int)(line.TaxRate * 100m) : (int)line.TaxRate;

            lines.Add(new Dictionary<string, object?>
            {
                ["description"]    = line.Description ?? $"Line {lineNo}",
                ["itemType"]       = "EGS",
                ["itemCode"]       = $"EG-{taxId}-{lineNo:00000}",
                ["unitType"]       = line.UnitOfMeasure ?? "EA",
                ["quantity"]       = line.Quantity,
                ["internalCode"]   = line.LineNo.ToString(),
                ["salesTotal"]     = net,
                ["total"]          = gross,
                ["valueDifference"]= 0,
                ["totalTaxableFees"]= 0,
                ["netTotal"]       = net,
                ["itemsDiscount"]  = 0,
                ["unitValue"]      = new Dictionary<string, object?>
                {
                    ["currencySold"] = invoice.Currency,
                    ["amountEGP"]    = line.UnitPrice,
                },
                ["discount"]       = new Dictionary<string, object?> { ["rate"] = 0, ["amount"] = 0 },
                ["taxableItems"]   = new List<object?>
                {
                    new Dictionary<string, object?>
                    {
                        // subType depends only on whether the truncated rate is above zero, so a
                        // rate of 0.004 becomes 0 and takes the zero-rate subtype.
                        ["taxType"] = document.TaxType,
                        ["amount"]  = tax,
                        ["subType"] = taxRate > 0 ? "V001" : "V009",
                        ["rate"]    = taxRate,
                    }
                }
            });
        }

        // Invoice totals are rounded away from zero to two places, like the line amounts; the
        // sum of the lines can still differ from these totals by rounding.
        var subtotal = decimal.Round(invoice.Subtotal, 2, MidpointRounding.AwayFromZero);
        var taxTotal = decimal.Round(invoice.TaxAmount, 2, MidpointRounding.AwayFromZero);

        // totalSalesAmount and netAmount both carry the rounded subtotal, and totalAmount rounds
        // invoice.Total the same way, while totalDiscountAmount is sent as stored without
        // rounding.
        return new Dictionary<string, object?>
        {
            ["issuer"] = new Dictionary<string, object?>
            {
                ["type"]    = "B",
                ["id"]      = taxId,
                ["name"]    = company.TradeName,
                ["address"] = BuildAddress(company),
            },
            ["receiver"] = new Dictionary<string, object?>
            {
                ["type"]    = document.BuyerType,
                ["id"]      = string.IsNullOrWhiteSpace(document.BuyerTaxId) ? "  " : document.BuyerTaxId,
                ["name"]    = document.BuyerName,
                ["address"] = BuildReceiverAddress(party),
            },
            ["documentType"]        = document.DocumentKind.ToLowerInvariant(),
            ["documentTypeVersion"] = "1.0",
            ["dateTimeIssued"]      = issued.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
            ["taxpayerActivityCode"]= document.SellerActivityCode ?? company.ActivityCode,
            ["internalID"]          = document.InternalId,
            ["purchaseOrderReference"] = invoice.CustomerPo ?? "",
            ["invoiceLines"]        = lines,
            ["totalDiscountAmount"] = invoice.DiscountAmount,
            ["totalSalesAmount"]    = subtotal,
            ["netAmount"]           = subtotal,
            ["taxTotals"]           = new List<object?>
            {
                new Dictionary<string, object?> { ["taxType"] = document.TaxType, ["amount"] = taxTotal }
            },
            ["totalAmount"]         = decimal.Round(invoice.Total, 2, MidpointRounding.AwayFromZero),
            ["extraDiscountAmount"] = 0,
            ["totalItemsDiscountAmount"] = 0,
        };
    }

    /// <summary>
    /// The issuer address takes branch and location fields from the company profile and repeats the
    /// trade name as the landmark; country, floor and room are fixed values.
    /// </summary>
    private static Dictionary<string, object?> BuildAddress(EtaCompanyProfile company) => new()
    {
        ["branchID"]            = company.BranchCode,
        ["country"]             = "EG",
        ["governate"]           = company.Governate,
        ["regionCity"]          = company.RegionCity,
        ["street"]              = company.Street,
        ["buildingNumber"]      = company.BuildingNumber,
        ["postalCode"]          = company.PostalCode,
        ["floor"]               = "1",
        ["room"]                = "1",
        ["landmark"]            = company.TradeName,
        ["additionalInformation"]= "",
    };

    /// <summary>
    /// The receiver address uses only the party's name, placed in the street field; every other
    /// field is a fixed value.
    /// </summary>
    private static Dictionary<string, object?> BuildReceiverAddress(Party party) => new()
    {
        ["country"]             = "EG",
        ["governate"]           = "Cairo",
        ["regionCity"]          = "Cairo",
        ["street"]              = party.Name,
        ["buildingNumber"]      = "1",
        ["postalCode"]          = "12345",
        ["floor"]               = "1",
        ["room"]                = "1",
        ["landmark"]            = "1",
        ["additionalInformation"]= "1",
    };
}
