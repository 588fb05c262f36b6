/*
 * Gate checks for administrative reversals of commercial invoices: undoing approval, undoing
 * posting and force-deleting. Each method reads the invoice plus facts the caller passes in,
 * changes nothing, and returns a CONFLICT failure with a user-facing message at the first rule
 * broken, or Ok.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Commercial;

public static class CommercialInvoiceAdminRules
{
    public static Result ValidateUnapprove(CommercialInvoice invoice)
    {
        // The comparison ignores case, so "approved" passes too; every other state, Posted
        // included, is refused.
        if (!string.Equals(invoice.State, "Approved", StringComparison.OrdinalIgnoreCase))
            return Result.Fail("CONFLICT", "يمكن إلغاء الاعتماد للفواتير المعتمدة فقط (قبل الترحيل).");
        return Result.Ok();
    }

    public static Result ValidateUnpost(
        CommercialInvoice invoice,
        bool hasPaymentAllocations,
        string? eInvoiceStatus)
    {
        if (!string.Equals(invoice.State, "Posted", StringComparison.OrdinalIgnoreCase))
            return Result.Fail("CONFLICT", "يمكن إلغاء الترحيل للفواتير المرحّلة فقط.");
        // A flagged allocation or a paid amount above the 0.01 slack blocks unposting: 0.01 paid
        // still passes, 0.02 fails.
        if (hasPaymentAllocations || invoice.PaidAmount > 0.01m)
            return Result.Fail("CONFLICT", "لا يمكن إلغاء الترحيل — توجد دفعات مرتبطة. ألغِ تخصيص الدفعات أولاً.");
        // A null or blank status passes; only Submitted or Accepted, in any case, blocks.
        if (!string.IsNullOrWhiteSpace(eInvoiceStatus)
            && (string.Equals(eInvoiceStatus, "Submitted", StringComparison.OrdinalIgnoreCase)
                || string.Equals(eInvoiceStatus, "Accepted", StringComparison.OrdinalIgnoreCase)))
            return Result.Fail("CONFLICT", "لا يمكن إلغاء الترحيل — الفاتورة الإلكترونية مُرسَلة أو مقبولة.");
        // Blocking needs both a certificate link and a positive certified amount, so a linked
        // invoice with zero WorkCertified passes.
        if (!string.IsNullOrWhiteSpace(invoice.CertificateId?.ToString()) && invoice.WorkCertified > 0m)
            return Result.Fail("CONFLICT", "لا يمكن إلغاء الترحيل — فاتورة مرتبطة بمستخلص مشروع.");
        return Result.Ok();
    }

    public static Result ValidateForceDelete(CommercialInvoice invoice, bool hasPaymentAllocations)
    {
        // Posted is tested first so the caller is told to unpost rather than getting the generic
        // state refusal.
        if (string.Equals(invoice.State, "Posted", StringComparison.OrdinalIgnoreCase))
            return Result.Fail("CONFLICT", "الفاتورة مرحّلة — استخدم إلغاء الترحيل ثم الحذف.");
        if (hasPaymentAllocations || invoice.PaidAmount > 0.01m)
            return Result.Fail("CONFLICT", "لا يمكن الحذف — توجد دفعات مرتبطة.");
        if (!string.Equals(invoice.State, "Draft", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(invoice.State, "Approved", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(invoice.State, "Submitted", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(invoice.State, "Rejected", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(invoice.State, "Cancelled", StringComparison.OrdinalIgnoreCase))
            return Result.Fail("CONFLICT", "حالة الفاتورة لا تسمح بالحذف.");
        return Result.Ok();
    }
}
