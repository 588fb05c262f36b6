using LanreRen.Core.EInvoice;

namespace LanreRen.Core.EInvoice.Zatca;

/// <summary>تمييز الفواتير الضريبية (B2B) عن المبسّطة (B2C) — يحدّد المسار Clearance أو Reporting.</summary>
public static class ZatcaRouting
{
    /// <summary>معرّف عميل سعودي 15 رقم يرفع الفاتورة إلى ضريبية (B2B).</summary>
    private const int SaudiArcSchemeLength = 15;

    /// <summary>نوع الطرف P يعني مبسّطة (B2C) — يمنع وسم B2B عن عميل غير ضريبي.</summary>
    private const string BuyerTypePersonal = "P";

    /// <summary>
    /// The personal buyer type wins first; otherwise only the length of the trimmed tax id is
    /// checked, not its digits, so any 15-character id counts as tax (B2B).
    /// </summary>
    public static bool IsSimplified(CanonicalEInvoice document)
    {
        // B2C صريح من نوع الطرف: الفاتورة مبسّطة مهما كانت بنية المعرّف.
        if (string.Equals(document.BuyerType, BuyerTypePersonal, StringComparison.OrdinalIgnoreCase))
            return true;
        var buyerId = document.BuyerTaxId?.Trim() ?? "";
        // خارج السعودية (لا 15 رقم) أو بدون معرّف → مبسّطة؛ سعودي صحيح (15) → ضريبية.
        return buyerId.Length != SaudiArcSchemeLength;
    }

    /// <summary>
    /// Simplified invoices go to Reporting and all others to Clearance.
    /// </summary>
    public static string FlowLabel(CanonicalEInvoice document) =>
        IsSimplified(document) ? "Reporting" : "Clearance";
}
