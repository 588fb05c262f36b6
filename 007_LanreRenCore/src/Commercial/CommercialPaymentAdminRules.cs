/*
 * Guards for unposting and force-deleting a payment voucher, each returning a CONFLICT failure or
 * Ok without changing the payment.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Commercial;

public static class CommercialPaymentAdminRules
{
    public static Result ValidateUnpost(CommercialPayment payment)
    {
        if (!string.Equals(payment.State, "Posted", StringComparison.OrdinalIgnoreCase))
            return Result.Fail("CONFLICT", "يمكن إلغاء ترحيل السندات المرحّلة فقط.");
        return Result.Ok();
    }

    public static Result ValidateForceDelete(CommercialPayment payment)
    {
        // Posted is checked before the allow-list so the message tells the user to unpost first.
        if (string.Equals(payment.State, "Posted", StringComparison.OrdinalIgnoreCase))
            return Result.Fail("CONFLICT", "السند مرحّل — استخدم إلغاء الترحيل أولاً.");
        // Only Draft, Approved, Submitted and Cancelled may be deleted, ignoring case; unlike
        // invoices, Rejected is not allowed.
        if (!string.Equals(payment.State, "Draft", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(payment.State, "Approved", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(payment.State, "Submitted", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(payment.State, "Cancelled", StringComparison.OrdinalIgnoreCase))
            return Result.Fail("CONFLICT", "حالة السند لا تسمح بالحذف.");
        return Result.Ok();
    }
}
