/*
 * Mutable configuration for the Egyptian tax authority link. It holds separate invoice and receipt
 * credentials, signing agent details, device identifiers and address defaults. Three independent
 * environment strings drive the test flags, and EtaCompanyProfile.From reads the tax-ID override
 * pair.
 */
namespace LanreRen.Core.EInvoice.Eta;

/// <summary>إعدادات ربط مصلحة الضرائب المصرية — الفواتير الإلكترونية والإيصالات الإلكترونية.</summary>
public sealed class EtaModuleSettings
{
    public bool BridgeEnabled { get; set; }
    public string Environment { get; set; } = "test";

    /// <summary>فواتير: API Client (المنصة).</summary>
    public string InvoiceClientId { get; set; } = "";
    public string InvoiceClientSecret { get; set; } = "";

    /// <summary>إيصالات: بيانات اعتماد منفصلة عن الفواتير.</summary>
    public string ReceiptClientId { get; set; } = "";
    public string ReceiptClientSecret { get; set; } = "";

    /// <summary>نقاط بيع (من بوابة مصر): إيصال POS لكل نقطة.</summary>
    public string PosSerial { get; set; } = "";

    public string BranchCode { get; set; } = "0";
    public string ActivityCode { get; set; } = "4741";

    /// <summary>وكيل التوقيع فقط — لا يُرسل للمنصة.</summary>
    public string AgentUrl { get; set; } = "http://127.0.0.1:5002";
    public string AgentPin { get; set; } = "";
    public string TokenType { get; set; } = "epass2003";

    public string BridgeBaseUrl { get; set; } = "http://127.0.0.1:8000";

    public string Governate { get; set; } = "القاهرة";
    public string RegionCity { get; set; } = "المعادي";
    public string SyndicateLicenseNumber { get; set; } = "1000056";

    /// <summary>مفتاح إيصال.</summary>
    public string ReceiptPresharedKey { get; set; } = "";
    /// <summary>بيئة الإيصال — افتراضي test.</summary>
    public string ReceiptEnvironment { get; set; } = "test";
    /// <summary>بيئة الفاتورة — افتراضي test.</summary>
    public string InvoiceEnvironment { get; set; } = "test";
    public string ReceiptPosOsVersion { get; set; } = "os";
    public string InvoicePosOsVersion { get; set; } = "os";
    public string ReceiptPosModelFramework { get; set; } = "1";
    public string DeviceSerial { get; set; } = "";
    public string VatSubtype { get; set; } = "V009";
    /// <summary>
    /// Counts as test for "test" or "preprod" in any letter case, and every other value, including
    /// an empty string, reads as non-test. IsReceiptTest and IsInvoiceTest apply the same rule to
    /// their own strings, so the general, receipt and invoice flags can disagree.
    /// </summary>
    public bool IsTest =>
        Environment.Equals("test", StringComparison.OrdinalIgnoreCase)
        || Environment.Equals("preprod", StringComparison.OrdinalIgnoreCase);

    public bool IsReceiptTest =>
        ReceiptEnvironment.Equals("test", StringComparison.OrdinalIgnoreCase)
        || ReceiptEnvironment.Equals("preprod", StringComparison.OrdinalIgnoreCase);

    public bool IsInvoiceTest =>
        InvoiceEnvironment.Equals("test", StringComparison.OrdinalIgnoreCase)
        || InvoiceEnvironment.Equals("preprod", StringComparison.OrdinalIgnoreCase);
    public bool InvoiceEnabled { get; set; } = true;
    public bool ReceiptEnabled { get; set; } = true;
    public bool ReceiptAutoPrint { get; set; }
    /// <summary>إجبار RIN بديل بدل رقم ملف المنشأة.</summary>
    public bool ForceCompanyTaxId { get; set; }
    /// <summary>
    /// Takes effect only when ForceCompanyTaxId is true and this value is non-blank; otherwise the
    /// company's own tax ID stands.
    /// </summary>
    public string? CompanyTaxIdOverride { get; set; }
}
