using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Masters;

public static class PaymentTermRules
{
    /// <summary>Trims the row in place and folds the status to Active unless it is Inactive.</summary>
    public static Result Normalize(PaymentTerm row)
    {
        row.Code = (row.Code ?? string.Empty).Trim();
        row.Name = (row.Name ?? string.Empty).Trim();
        row.Status = string.Equals(row.Status?.Trim(), "Inactive", StringComparison.OrdinalIgnoreCase) ? "Inactive" : "Active";
        if (string.IsNullOrWhiteSpace(row.Code) || string.IsNullOrWhiteSpace(row.Name))
            return Result.Fail("VALIDATION", "رمز واسم شرط الدفع مطلوبان.");
        if (row.DueDays < 0)
            return Result.Fail("VALIDATION", "عدد أيام الاستحقاق لا يمكن أن يكون سالباً.");
        return Result.Ok();
    }

    /// <summary>The due date: the document date plus the term's days (0 means due on the date).</summary>
    public static DateTimeOffset DueDate(DateTimeOffset documentDate, int dueDays)
        => documentDate.AddDays(Math.Max(0, dueDays));
}
