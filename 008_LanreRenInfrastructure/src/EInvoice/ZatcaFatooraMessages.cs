/*
 * Picks an Arabic user message by status range. A 4xx whose body contains "invalid"
 * (case-insensitive) gets a rejection text, other 4xx codes get a generic text including the code,
 * 5xx asks the user to retry, and anything else reports processed.
 */
using System.Net;

namespace LanreRen.Infrastructure.EInvoice;

internal static class ZatcaFatooraMessages
{
    public static string ToArabic(HttpStatusCode status, string body)
    {
        var code = (int)status;
        if (code >= 400 && code < 500)
        {
            if (body.Contains("invalid", StringComparison.OrdinalIgnoreCase))
                return "رفضت الهيئة الفاتورة — تحقق من XML/التوقيع/CSID (422).";
            return $"رفض البوابة ({code}) — راجع تفاصيل الاستجابة.";
        }

        if (code >= 500)
            return "خطأ من بوابة فاتورة — أعد المحاولة لاحقاً.";

        return "تمت المعالجة.";
    }
}
