/*
 * Turns a POS order or a commercial invoice into the nested Dictionary<string, object> and
 * List<object> shape of an ETA e-receipt (type S, version 1.2), the form EtaReceiptSerializer
 * walks. Both builders produce the same layout: a header with an issue time kept in the past and
 * an empty uuid, a seller block from BuildSeller, a buyer block from the optional customer, one
 * item per line and one T1 tax total. FromPosOrder sums its totals from the rounded lines, while
 * FromRetailInvoice takes the invoice's own figures. Many fields are written as fixed literals
 * whatever the input.
 */
using System.Globalization;
using LanreRen.Core.Commercial;
using LanreRen.Core.Crm;
using LanreRen.Core.Pos;

namespace LanreRen.Core.EInvoice.Eta;

/// <summary>Builds ETA ereceipt payloads (receipt type version 1.2).</summary>
public static class EtaReceiptPayloadBuilder
{
    /// <summary>
    /// Lines are taken in LineNo order but numbered by position. LineNo values 3, 7, 9 become
    /// internal codes 1, 2, 3 and item codes ending 0001, 0002, 0003. An empty line list gives an
    /// empty itemData and zero totals.
    /// </summary>
    public static Dictionary<string, object> FromPosOrder(
        PosOrder order,
        IList<PosOrderLine> lines,
        EtaCompanyProfile company,
        Party? customer = null)
    {
        // A creation time ahead of this machine's clock is replaced by now minus 5 seconds, so the
        // written issue time is never in the future by local time.
        var issuedAt = order.CreatedAt.UtcDateTime;
        if (issuedAt > DateTime.UtcNow)
        {
            issuedAt = DateTime.UtcNow.AddSeconds(-5);
        }

        var itemData = new List<object>();
        decimal totalSales = 0;
        decimal totalTax = 0;

        var lineNo = 0;
        foreach (var line in lines.OrderBy(l => l.LineNo))
        {
            lineNo++;
            // Net is quantity times unit price minus the line discount, rounded half away from
            // zero, e.g. 3 × 10.223 − 0 = 30.669 → 30.67. Tax is the stored TaxAmount rounded, not
            // recomputed from the rate.
            var net = decimal.Round(line.Quantity * line.UnitPrice - line.DiscountAmount, 2, MidpointRounding.AwayFromZero);
            var tax = decimal.Round(line.TaxAmount, 2, MidpointRounding.AwayFromZero);
            totalSales += net;
            totalTax += tax;
            // Rates of 1 or less are read as fractions and larger ones as percentages, so 0.14 →
            // 14 and 14 → 14. A rate of exactly 1 becomes 100, and the int cast truncates, so
            // 0.145 → 14.
            var taxRatePercent = line.TaxRate <= 1
                ? (int)(line.TaxRate * 100)
                : (int)line.TaxRate;

            // Amounts go into the item as decimals, so a net of 30.67 is sent as 30.67 and matches
            // what totalSales adds up.
            itemData.Add(new Dictionary<string, object>
            {
                ["internalCode"] = lineNo.ToString(),
                ["description"] = line.Description ?? "Item",
                ["itemType"] = "EGS",
                ["itemCode"] = $"EG-{company.Rin}-{lineNo:0000}",
                ["unitType"] = "EA",
                ["quantity"] = line.Quantity,
                ["unitPrice"] = line.UnitPrice,
                ["netSale"] = net,
                ["totalSale"] = net,
                ["total"] = net + tax,
                ["commercialDiscountData"] = new List<object>
                {
                    new Dictionary<string, object> { ["amount"] = 0, ["description"] = "XYZ" }
                },
                ["itemDiscountData"] = new List<object>
                {
                    new Dictionary<string, object> { ["amount"] = 0, ["description"] = "ABC" },
                    new Dictionary<string, object> { ["amount"] = 0, ["description"] = "XYZ" }
                },
                ["valueDifference"] = 0,
                ["taxableItems"] = new List<object>
                {
                    new Dictionary<string, object>
                    {
                        // This is the only tax entry per item, holding the 2-place tax and the
                        // whole-number rate. netSale and totalSale both hold the net, and total is
                        // net plus tax.
                        ["taxType"] = "T1",
                        ["amount"] = tax,
                        ["subType"] = "V009",
                        ["rate"] = taxRatePercent
                    }
                }
            });
        }

        // Totals are summed from the per-line 2-place values and rounded again to 2 places. They
        // are written as decimals.
        totalSales = decimal.Round(totalSales, 2, MidpointRounding.AwayFromZero);
        totalTax = decimal.Round(totalTax, 2, MidpointRounding.AwayFromZero);
        // totalAmount is the sum of the 2-place totals. Example: sales 30.67 and tax 4.29 give a
        // total of 34.96, next to totalSales 30.67.
        var totalAmount = totalSales + totalTax;

        // Buyer type is "P" when there is no customer or its TaxId is blank, and "B" otherwise;
        // id, name and mobile fall back to fixed values. netAmount repeats totalSales. The
        // discount totals and feesAmount are 0, while each line's own discount shows up only
        // inside its net.
        return new Dictionary<string, object>
        {
            ["header"] = new Dictionary<string, object>
            {
                ["dateTimeIssued"] = issuedAt.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                ["receiptNumber"] = order.Number,
                ["uuid"] = "",
                ["previousUUID"] = "",
                ["referenceOldUUID"] = "",
                ["currency"] = order.Currency,
                ["exchangeRate"] = 0,
                ["sOrderNameCode"] = "sOrderNameCode",
                ["orderdeliveryMode"] = "",
                ["grossWeight"] = 6.58,
                ["netWeight"] = 6.89
            },
            ["documentType"] = new Dictionary<string, object>
            {
                ["receiptType"] = "S",
                ["typeVersion"] = "1.2"
            },
            ["seller"] = BuildSeller(company),
            ["buyer"] = new Dictionary<string, object>
            {
                ["type"] = customer == null || string.IsNullOrWhiteSpace(customer.TaxId) ? "P" : "B",
                ["id"] = customer?.TaxId ?? "",
                ["name"] = customer?.Name ?? "نقدا",
                ["mobileNumber"] = customer?.Phone ?? "01200000000",
                ["paymentNumber"] = "123"
            },
            ["itemData"] = itemData,
            ["totalSales"] = totalSales,
            ["totalCommercialDiscount"] = 0,
            ["totalItemsDiscount"] = 0,
            ["extraReceiptDiscountData"] = new List<object>
            {
                new Dictionary<string, object> { ["amount"] = 0, ["description"] = "ABC" }
            },
            ["netAmount"] = totalSales,
            ["feesAmount"] = 0,
            ["totalAmount"] = totalAmount,
            ["taxTotals"] = new List<object>
            {
                new Dictionary<string, object>
                {
                    // One T1 total covers the receipt because every item is tagged T1.
                    ["taxType"] = "T1",
                    ["amount"] = totalTax
                }
            },
            ["paymentMethod"] = "C",
            ["adjustment"] = 0,
            ["contractor"] = new Dictionary<string, object>
            {
                ["name"] = "contractor1",
                ["amount"] = 2.563,
                ["rate"] = 2.3
            },
            ["beneficiary"] = new Dictionary<string, object>
            {
                ["amount"] = 20.569,
                ["rate"] = 2.147
            }
        };
    }

    /// <summary>
    /// Builds the same receipt layout from the invoice's lines in their stored order. Numbering
    /// comes from the position index, so the first line gets internal code 1 and item code
    /// EG-{Rin}-0001. Unit type comes from the line's UnitOfMeasure, falling back to EA.
    /// </summary>
    public static Dictionary<string, object> FromRetailInvoice(
        CommercialInvoice invoice,
        EtaCompanyProfile company,
        Party? customer = null)
    {
        var issuedAt = invoice.InvoiceDate.UtcDateTime;
        if (issuedAt > DateTime.UtcNow)
        {
            issuedAt = DateTime.UtcNow.AddSeconds(-5);
        }

        var itemData = invoice.Lines
            .Select((line, idx) =>
            {
                // LineAmount is used as the net directly and is not rebuilt from quantity, price
                // and discount, e.g. 30.669 becomes 30.67.
                var net = decimal.Round(line.LineAmount, 2, MidpointRounding.AwayFromZero);
                var tax = decimal.Round(line.TaxAmount, 2, MidpointRounding.AwayFromZero);
                // This uses the same fraction-or-percent rule as the POS path, so 0.14 → 14 and 14
                // → 14.
                var taxRatePercent = line.TaxRate <= 1 ? (int)(line.TaxRate * 100) : (int)line.TaxRate;

                return (object)new Dictionary<string, object>
                {
                    ["internalCode"] = (idx + 1).ToString(),
                    ["description"] = line.Description ?? "Item",
                    ["itemType"] = "EGS",
                    ["itemCode"] = $"EG-{company.Rin}-{idx + 1:0000}",
                    ["unitType"] = line.UnitOfMeasure ?? "EA",
                    ["quantity"] = line.Quantity,
                    ["unitPrice"] = line.UnitPrice,
                    ["netSale"] = net,
                    ["totalSale"] = net,
                    ["total"] = net + tax,
                    ["commercialDiscountData"] = new List<object>
                    {
                        new Dictionary<string, object> { ["amount"] = 0, ["description"] = "XYZ" }
                    },
                    ["itemDiscountData"] = new List<object>
                    {
                        new Dictionary<string, object> { ["amount"] = 0, ["description"] = "ABC" }
                    },
                    ["taxableItems"] = new List<object>
                    {
                        new Dictionary<string, object>
                        {
                            ["taxType"] = "T1",
                            ["amount"] = tax,
                            ["subType"] = "V009",
                            ["rate"] = taxRatePercent
                        }
                    }
                };
            })
            .ToList();

        // The header totals come from the invoice's own Subtotal and TaxAmount, each rounded to
        // 2 places. They are not summed from the lines, so they can differ from the item values
        // by rounding.
        var totalSales = decimal.Round(invoice.Subtotal, 2, MidpointRounding.AwayFromZero);
        var taxAmount = decimal.Round(invoice.TaxAmount, 2, MidpointRounding.AwayFromZero);

        // Compared with FromPosOrder, items here carry one itemDiscountData entry and no
        // valueDifference key. totalAmount adds the two rounded figures, e.g. Subtotal 100.004 and
        // TaxAmount 14.005 give 100.00 + 14.01 = 114.01.
        return new Dictionary<string, object>
        {
            ["header"] = new Dictionary<string, object>
            {
                ["dateTimeIssued"] = issuedAt.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                ["receiptNumber"] = invoice.Number,
                ["uuid"] = "",
                ["previousUUID"] = "",
                ["referenceOldUUID"] = "",
                ["currency"] = invoice.Currency,
                ["exchangeRate"] = 0,
                ["sOrderNameCode"] = "sOrderNameCode",
                ["orderdeliveryMode"] = "",
                ["grossWeight"] = 6.58,
                ["netWeight"] = 6.89
            },
            ["documentType"] = new Dictionary<string, object>
            {
                ["receiptType"] = "S",
                ["typeVersion"] = "1.2"
            },
            ["seller"] = BuildSeller(company),
            ["buyer"] = new Dictionary<string, object>
            {
                ["type"] = customer == null || string.IsNullOrWhiteSpace(customer.TaxId) ? "P" : "B",
                ["id"] = customer?.TaxId ?? "",
                ["name"] = customer?.Name ?? "نقدا",
                ["mobileNumber"] = customer?.Phone ?? "01200000000",
                ["paymentNumber"] = "123"
            },
            ["itemData"] = itemData,
            ["totalSales"] = totalSales,
            ["totalCommercialDiscount"] = 0,
            ["totalItemsDiscount"] = 0,
            ["extraReceiptDiscountData"] = new List<object>
            {
                new Dictionary<string, object> { ["amount"] = 0, ["description"] = "ABC" }
            },
            ["netAmount"] = totalSales,
            ["feesAmount"] = 0,
            ["totalAmount"] = totalSales + taxAmount,
            ["taxTotals"] = new List<object>
            {
                new Dictionary<string, object>
                {
                    ["taxType"] = "T1",
                    ["amount"] = taxAmount
                }
            },
            ["paymentMethod"] = "C",
            ["adjustment"] = 0,
            ["contractor"] = new Dictionary<string, object>
            {
                ["name"] = "contractor1",
                ["amount"] = 2.563,
                ["rate"] = 2.3
            },
            ["beneficiary"] = new Dictionary<string, object>
            {
                ["amount"] = 20.569,
                ["rate"] = 2.147
            }
        };
    }

    /// <summary>
    /// Fills the seller block from the company profile. Country is always EG, floor and room are
    /// "1", and landmark reuses the trade name.
    /// </summary>
    private static Dictionary<string, object> BuildSeller(EtaCompanyProfile company) => new()
    {
        ["rin"] = company.Rin,
        ["companyTradeName"] = company.TradeName,
        ["branchCode"] = company.BranchCode,
        ["branchAddress"] = new Dictionary<string, object>
        {
            ["country"] = "EG",
            ["governate"] = company.Governate,
            ["regionCity"] = company.RegionCity,
            ["street"] = company.Street,
            ["buildingNumber"] = company.BuildingNumber,
            ["postalCode"] = company.PostalCode,
            ["floor"] = "1",
            ["room"] = "1",
            ["landmark"] = company.TradeName,
            ["additionalInformation"] = ""
        },
        ["deviceSerialNumber"] = company.PosSerial,
        ["syndicateLicenseNumber"] = company.SyndicateLicenseNumber,
        ["activityCode"] = company.ActivityCode
    };
}
