/*
 * Applies purchasing settings as extra checks on commercial orders. Any order whose Direction is
 * not "Purchase" (compared case-insensitively) gets Result.Ok.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Commercial;

/// <summary>Purchasing-module gates for purchase orders.</summary>
public static class PurchasingOrderRules
{
    public static Result ValidatePurchaseOrderDraft(
        CommercialOrder order,
        bool supplierQuoteRequired)
    {
        if (!string.Equals(order.Direction, "Purchase", StringComparison.OrdinalIgnoreCase))
            return Result.Ok();

        if (supplierQuoteRequired && order.SourceQuoteId is null)
        {
            return Result.Fail(
                "VALIDATION",
                "إعدادات المشتريات تتطلب ربط أمر الشراء بعرض سعر مورد.");
        }

        return Result.Ok();
    }

    public static Result ValidatePurchaseOrderTransition(
        CommercialOrder order,
        string previousState,
        string action,
        decimal requireApprovalAbove)
    {
        if (!string.Equals(order.Direction, "Purchase", StringComparison.OrdinalIgnoreCase))
            return Result.Ok();

        // High-value additional gate.
        var isApprove = action.Equals("Approve", StringComparison.OrdinalIgnoreCase);
        // Only an Approve action with a positive threshold and a total at or above it is gated.
        // With a threshold of 10000, a total of 10000 is gated and 9999.99 passes.
        if (!isApprove ||
            requireApprovalAbove <= 0m ||
            order.Total < requireApprovalAbove)
        {
            return Result.Ok();
        }

        // A gated approval must come directly from Submitted; approving from any other previous
        // state fails.
        if (!previousState.Equals("Submitted", StringComparison.OrdinalIgnoreCase))
        {
            return Result.Fail(
                "VALIDATION",
                $"أمر الشراء بمبلغ {order.Total:N2} يتطلب تقديماً ثم اعتماداً (حد الاعتماد {requireApprovalAbove:N2}).");
        }

        return Result.Ok();
    }
}
