/*
 * Static checks that a Party's customer, supplier and payee flags fit the kind of transaction it
 * is used in. Each check returns Result.Ok or a "VALIDATION" failure with an Arabic message. The
 * two direction validators first pass the direction string through a normaliser, so any
 * unrecognised or null value falls back to "Sales" or "Receive", and then switch on the result.
 * The checks hold no state and can be called in any order.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Crm;

/// <summary>
/// قواعد أدوار الطرف في العمليات التجارية (نمطية ERP).
/// عميل + مورد معاً مسموح؛ التقييد حسب نوع المعاملة فقط.
/// </summary>
public static class PartyRoleRules
{
    /// <summary>
    /// Only a case-insensitive match of "Purchase" counts as purchase; "PURCHASE" gives "Purchase",
    /// while null, "" or "Buy" all give "Sales".
    /// </summary>
    public static string NormalizeCommercialDirection(string? direction) =>
        string.Equals(direction, "Purchase", StringComparison.OrdinalIgnoreCase) ? "Purchase" : "Sales";

    /// <summary>
    /// Only a case-insensitive match of "Pay" counts as pay; any other value, null included, gives
    /// "Receive".
    /// </summary>
    public static string NormalizePaymentDirection(string? direction) =>
        string.Equals(direction, "Pay", StringComparison.OrdinalIgnoreCase) ? "Pay" : "Receive";

    /// <summary>الفاتورة والطلب والمرتجع حسب الاتجاه.</summary>
    public static Result ValidateCommercialDirection(Party? party, string? direction)
    {
        if (party is null)
            return Result.Fail("VALIDATION", "الطرف غير موجود.");

        // The guards test only the role the direction needs, so a party flagged as both customer
        // and supplier passes either direction.
        return NormalizeCommercialDirection(direction) switch
        {
            "Sales" when !party.IsCustomer =>
                Result.Fail("VALIDATION", "دورة المبيعات تخص العملاء فقط — هذا الطرف ليس عميلاً."),
            "Purchase" when !party.IsSupplier =>
                Result.Fail("VALIDATION", "دورة المشتريات تخص الموردين فقط — هذا الطرف ليس مورداً."),
            _ => Result.Ok()
        };
    }

    /// <summary>سند القبض = عميل؛ سند الصرف = مورد أو مستفيد.</summary>
    public static Result ValidatePaymentDirection(Party? party, string? direction)
    {
        if (party is null)
            return Result.Fail("VALIDATION", "الطرف غير موجود.");

        return NormalizePaymentDirection(direction) switch
        {
            "Receive" when !party.IsCustomer =>
                Result.Fail("VALIDATION", "سند القبض يخص العملاء فقط — هذا الطرف ليس عميلاً."),
            "Pay" when !party.IsSupplier && !party.IsPayee =>
                Result.Fail("VALIDATION", "سند الصرف يخص الموردين أو المستفيدين (موظفين) — هذا الطرف غير مؤهل."),
            _ => Result.Ok()
        };
    }

    public static Result ValidatePreferredSupplier(Party? party)
    {
        // A missing preferred supplier is optional and passes, unlike the other checks where null
        // fails.
        if (party is null)
            return Result.Ok();
        return party.IsSupplier
            ? Result.Ok()
            : Result.Fail("VALIDATION", "طلب الشراء يخص الموردين — المورد المفضل يجب أن يكون مورداً.");
    }

    public static Result ValidateSalesCustomer(Party? party)
    {
        if (party is null)
            return Result.Fail("VALIDATION", "العميل غير موجود.");
        return party.IsCustomer
            ? Result.Ok()
            : Result.Fail("VALIDATION", "هذا الإجراء يخص العملاء فقط — الطرف ليس عميلاً.");
    }

    /// <summary>الدافع الفعلي في فواتير المبيعات — يجب أن يكون عميلاً.</summary>
    public static Result ValidatePayerParty(Party? payer, string? invoiceDirection)
    {
        // A null payer passes before the direction is read, so a purchase invoice without a payer
        // is accepted.
        if (payer is null)
            return Result.Ok();
        if (NormalizeCommercialDirection(invoiceDirection) != "Sales")
            return Result.Fail("VALIDATION", "الدافع الفعلي يُستخدم في فواتير المبيعات فقط.");
        return payer.IsCustomer
            ? Result.Ok()
            : Result.Fail("VALIDATION", "الدافع الفعلي يجب أن يكون عميلاً.");
    }

    /// <summary>نقطة البيع — عميل فعلي أو عابر معرّف (لا يُستخدم مورد كبيع تجزئة).</summary>
    public static Result ValidatePosCustomer(Party? party, bool allowWalkIn = false)
    {
        if (party is null)
            return Result.Fail("VALIDATION", "العميل غير موجود.");
        // Walk-in mode skips the role check entirely, but the party must still exist.
        if (allowWalkIn)
            return Result.Ok();
        return party.IsCustomer
            ? Result.Ok()
            : Result.Fail("VALIDATION", "نقطة البيع تخص العملاء فقط — لا يمكن استخدام مورد في عملية بيع.");
    }
}
