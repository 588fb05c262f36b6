/*
 * Decides whether a purchase invoice may be posted under the purchasing settings: an optional
 * required goods receipt and an optional three-way match of order, receipt and invoice amounts.
 * Settings, order and receipt come from caller-supplied loaders awaited only when a step needs
 * them, so sales invoices load nothing and the order and receipt are fetched only for a match. The
 * match compares document totals or per-product sums, chosen by a setting.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Commercial;

public static class PurchasingInvoiceGuard
{
    public static async Task<Result> ValidatePurchaseInvoicePostAsync(
        CommercialInvoice invoice,
        Func<Task<CommercialOrder?>> loadOrder,
        Func<Task<CommercialDelivery?>> loadDelivery,
        Func<Task<PurchasingModuleSettings.Parsed>> loadPurchasingSettings,
        CancellationToken ct)
    {
        if (!string.Equals(invoice.Direction, "Purchase", StringComparison.OrdinalIgnoreCase))
            return Result.Ok();

        var settings = await loadPurchasingSettings();

        if (settings.GrnRequired)
        {
            if (invoice.SourceDeliveryId is null)
                return Result.Fail("VALIDATION", "فاتورة الشراء تتطلب إشعار استلام (GRN) مرتبطاً.");
        }

        // With no receipt linked, or with matching off, the invoice passes without loading the
        // order or receipt.
        if (invoice.SourceDeliveryId is null || !settings.ThreeWayMatch)
            return Result.Ok();

        if (invoice.SourceOrderId is null)
            return Result.Fail("VALIDATION", "المطابقة الثلاثية تتطلب أمر شراء مرتبطاً بالفاتورة.");

        var order = await loadOrder();
        var delivery = await loadDelivery();
        if (order is null || delivery is null)
            return Result.Fail("VALIDATION",
                "أمر الشراء أو إشعار الاستلام غير موجود للمطابقة الثلاثية.");

        // The receipt must itself be posted before any amounts are compared.
        if (!string.Equals(delivery.State, "Posted", StringComparison.OrdinalIgnoreCase))
            return Result.Fail("VALIDATION",
                "يجب ترحيل GRN قبل ترحيل فاتورة المورد (مطابقة ثلاثية).");

        // A header total of zero or less falls back to the sum of line amounts.
        var poAmount = order.Total > 0 ? order.Total : order.Lines.Sum(l => l.LineAmount);
        var grnAmount = delivery.Total > 0 ? delivery.Total : delivery.Lines.Sum(l => l.LineAmount);
        var invAmount = invoice.Total > 0 ? invoice.Total : invoice.Lines.Sum(l => l.LineAmount);

        var maxRef = Math.Max(Math.Max(poAmount, grnAmount), invAmount);
        // The tolerance is resolved against the largest of the three amounts, so it may depend on
        // document size.
        var tolerance = PurchasingModuleSettings.ResolveThreeWayTolerance(settings, maxRef);

        if (settings.ThreeWayMatchLineLevel)
        {
            var lineResult = ValidateLineLevelMatch(invoice, order, delivery, tolerance);
            if (!lineResult.IsSuccess)
                return lineResult;
        }
        else if (!WithinTolerance(poAmount, grnAmount, tolerance) ||
                 !WithinTolerance(grnAmount, invAmount, tolerance))
        {
            return Result.Fail("VALIDATION",
                $"فشل المطابقة الثلاثية: PO={poAmount:N2} GRN={grnAmount:N2} فاتورة={invAmount:N2}");
        }

        return Result.Ok();
    }

    /// <summary>
    /// Line-level 3-way match: for each invoice line, compares the PO, GRN and invoice
    /// amounts of the same product within the tolerance.
    /// </summary>
    private static Result ValidateLineLevelMatch(
        CommercialInvoice invoice,
        CommercialOrder order,
        CommercialDelivery delivery,
        decimal tolerance)
    {
        foreach (var line in invoice.Lines)
        {
            // Every order and receipt line for this product is summed and compared with this
            // single invoice line.
            var poLineAmount = order.Lines.Where(l => l.ProductId == line.ProductId).Sum(l => l.LineAmount);
            var grnLineAmount = delivery.Lines.Where(l => l.ProductId == line.ProductId).Sum(l => l.LineAmount);
            var invLineAmount = line.LineAmount;

            // A product whose three amounts are all zero or below is skipped.
            if (poLineAmount <= 0 && grnLineAmount <= 0 && invLineAmount <= 0)
                continue;

            if (!WithinTolerance(poLineAmount, grnLineAmount, tolerance) ||
                !WithinTolerance(grnLineAmount, invLineAmount, tolerance))
            {
                return Result.Fail("VALIDATION",
                    $"فشل المطابقة الثلاثية على مستوى الصنف {line.ProductId}: PO={poLineAmount:N2} GRN={grnLineAmount:N2} فاتورة={invLineAmount:N2}");
            }
        }

        return Result.Ok();
    }

    /// <summary>
    /// Inclusive: a difference exactly equal to the tolerance passes.
    /// </summary>
    private static bool WithinTolerance(decimal a, decimal b, decimal tolerance)
        => Math.Abs(a - b) <= tolerance;

    /// <summary>
    /// Returns just the two flags; all parsing happens in the settings type.
    /// </summary>
    public static (bool grnRequired, bool threeWayMatch) ParsePurchasingFlags(string? settingsJson)
    {
        var parsed = PurchasingModuleSettings.Parse(settingsJson);
        return (parsed.GrnRequired, parsed.ThreeWayMatch);
    }
}
