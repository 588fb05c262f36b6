/*
 * Holds the fixed identities of the nine built-in print definitions and the A4 HTML templates they
 * are printed with. Definitions pairs each Guid field with a code, an Arabic title, a kind key and
 * a document type of either transaction or master, and builds a new array on every read.
 * BodyForSystemCode chooses one of four templates from a code string. Each template is a raw
 * string whose {{Name}} placeholders and {{#Lines}} and {{#Legal}} sections stay as literal text
 * for a Mustache-style renderer. The data passed to that renderer must therefore use exactly these
 * names. The Legal QR image expects a data URI such as QrImageFactory.ToPngDataUri returns.
 */
namespace LanreRen.Core.Output;

/// <summary>
/// كتالوج تعريفات الطباعة النظامية الموحّدة A4 بالعربية. يلتقط الهيكل الموحَّد الذي تحتاجه الوثائق والفواتير:
/// بيانات الشركة والمستند والطرف والترويسة وجدول البنود والإجماليات والتذييل والتواقيع، مع عرض الحقول القانونية
/// عندما تزوّدها طبقة الامتثال.
/// </summary>
public static class SystemPrintCatalog
{
	/// <summary>رقم إصدار قالب الكتالوج.</summary>
	public const int TemplateVersion = 3;
	/// <summary>
	/// هوية تعريف فاتورة النظام.
	/// </summary>
	public static readonly Guid InvoiceDef = Guid.Parse("d0c00000-0001-4000-8000-000000000001");
	/// <summary>
	/// هوية عرض سعر النظام.
	/// </summary>
	public static readonly Guid QuoteDef = Guid.Parse("d0c00000-0001-4000-8000-000000000002");
	/// <summary>
	/// هوية أمر البيع/الشراء.
	/// </summary>
	public static readonly Guid OrderDef = Guid.Parse("d0c00000-0001-4000-8000-000000000003");
	/// <summary>
	/// هوية إذن التسليم/الاستلام.
	/// </summary>
	public static readonly Guid DeliveryDef = Guid.Parse("d0c00000-0001-4000-8000-000000000004");
	/// <summary>
	/// هوية سند القبض/الصرف.
	/// </summary>
	public static readonly Guid PaymentDef = Guid.Parse("d0c00000-0001-4000-8000-000000000005");
	/// <summary>
	/// هوية قيد اليومية.
	/// </summary>
	public static readonly Guid JournalDef = Guid.Parse("d0c00000-0001-4000-8000-000000000006");
	/// <summary>
	/// هوية طلب الشراء.
	/// </summary>
	public static readonly Guid RequestDef = Guid.Parse("d0c00000-0001-4000-8000-000000000007");
	/// <summary>
	/// هوية بطاقة الطرف (عميل/مورد).
	/// </summary>
	public static readonly Guid PartyDef = Guid.Parse("d0c00000-0001-4000-8000-000000000008");
	/// <summary>
	/// هوية بطاقة الصنف.
	/// </summary>
	public static readonly Guid ProductDef = Guid.Parse("d0c00000-0001-4000-8000-000000000009");

	/// <summary>
	/// يسرد التعريفات النظامية الموحّدة (الوثائق وبطاقات الطرف والصنف) مع هويتها وكودها وعنوانها ونوعها.
	/// </summary>
	public static IReadOnlyList<(Guid id, string code, string title, string kindKey, string documentType)> Definitions => new[]
	{
		(InvoiceDef, "sales.invoice", "فاتورة / إشعار", "invoice", "transaction"),
		(QuoteDef, "sales.quotation", "عرض سعر", "quotation", "transaction"),
		(OrderDef, "sales.order", "أمر بيع / شراء", "order", "transaction"),
		(DeliveryDef, "sales.delivery", "إذن تسليم / استلام", "delivery", "transaction"),
		(PaymentDef, "payment.entry", "سند قبض / صرف", "payment", "transaction"),
		(JournalDef, "accounting.journal", "قيد يومية", "journal", "transaction"),
		(RequestDef, "purchasing.request", "طلب مادة", "request", "transaction"),
		(PartyDef, "crm.party", "بطاقة طرف", "party", "master"),
		(ProductDef, "stock.product", "بطاقة صنف", "product", "master"),
	};

	/// <summary>
	/// يُنتج بذرة HTML بحسب كود النظام: الكود المنتهي بـ ".compact.ar" يعيد البذرة المختصَرة، و"invoice.legal.eg" يعيد
	/// الفاتورة المصرية ETA، و"invoice.legal.sa" يعيد الفاتورة السعودية ZATCA. كل كود آخر يعود إلى بذرة الفاتورة العامة.
	/// </summary>
	public static string BodyForSystemCode(string code)
	{
		// The arms are tried in order, so the case-insensitive suffix check runs before the exact
		// matches. "Sales.Invoice.COMPACT.AR" therefore gets CompactHtml, and so would
		// "invoice.legal.eg.compact.ar". The two legal codes are compared case-sensitively:
		// "invoice.legal.sa" gets the ZATCA layout, but "invoice.legal.SA" falls through to
		// CommercialHtml. None of the nine codes in Definitions ends in ".compact.ar" or equals a
		// legal code, so each of them gets CommercialHtml. The code must not be null, because the
		// guard on the first arm calls EndsWith on it.
		return code switch
		{
			_ when code.EndsWith(".compact.ar", StringComparison.OrdinalIgnoreCase) => CompactHtml(),
			"invoice.legal.eg" => LegalEtaHtml(),
			"invoice.legal.sa" => LegalZatcaHtml(),
			_ => CommercialHtml()
		};
	}

	/// <summary>
	/// يُنتج تخطيط HTML تجاري موحّد A4 بالعربية بأقسام ترويسة وجدول بنود وإجماليات وتذييل وتوقيعات، مع إظهار الحقول القانونية
	/// عندما تتوفّر.
	/// </summary>
	/// <returns>إفصاح HTML بصيغة RTL.</returns>
	public static string CommercialHtml()
	{
		// The literal has no $ prefix, so every {{...}} is plain text for the template engine.
		// Adding interpolation would turn these placeholders into C# holes. The closing quotes sit
		// at column zero, so no indentation is stripped from the HTML. Text direction comes from
		// Document.Direction, unlike the legal layouts, which fix rtl. The header shows
		// Company.Currency, not Document.Currency. The {{#Lines}} block emits one table row per
		// line item. The single {{#Legal}} block renders the authority, the tax ids, the UUID, the
		// submission and the QR image together. The watermark div is position-fixed, so it prints
		// behind the content.
		return """
<!doctype html>
<html dir="{{Document.Direction}}">
<head>
<meta charset="utf-8">
<title>{{Document.Title}} {{Document.Number}}</title>
<style>
@page { size: A4; margin: 12mm; }
body { font-family: Tahoma, "Segoe UI", Arial, sans-serif; color: #122033; margin: 0; }
.doc-head { display: flex; justify-content: space-between; gap: 16px; border-bottom: 2px solid #163a72; padding-bottom: 10px; margin-bottom: 14px; }
.brand { font-size: 20px; font-weight: 700; color: #163a72; }
.meta { text-align: start; font-size: 12px; color: #5b6b7c; }
.tax-line { font-size: 11px; color: #163a72; margin-top: 4px; }
h1 { margin: 0 0 6px; font-size: 22px; }
table { width: 100%; border-collapse: collapse; margin: 14px 0; font-size: 12px; }
th, td { border: 1px solid #d5dee8; padding: 6px 8px; }
th { background: #e6eef8; }
.tot { width: 280px; margin-inline-start: auto; }
.foot { margin-top: 22px; font-size: 12px; color: #5b6b7c; display: flex; justify-content: space-between; gap: 16px; }
.sign { min-width: 140px; border-top: 1px solid #122033; padding-top: 6px; text-align: center; }
.legal { margin-top: 18px; border: 1px solid #163a72; border-radius: 6px; padding: 10px; font-size: 11px; }
.legal-grid { display: flex; justify-content: space-between; gap: 12px; align-items: start; }
.legal-title { font-weight: 700; color: #163a72; margin-bottom: 4px; }
.legal-foot { margin-top: 8px; color: #5b6b7c; }
.qr-box { text-align: center; }
.page-foot { margin-top: 10px; font-size: 10px; color: #5b6b7c; text-align: center; }
.wm { position: fixed; inset: 30% 0 auto; text-align: center; font-size: 64px; color: rgba(22,58,114,0.08); font-weight: 700; }
</style>
</head>
<body>
<div class="wm">{{Document.Watermark}}</div>
<header class="doc-head">
  <div>
    <div class="brand">{{Company.Name}}</div>
    <div class="meta">{{Company.Country}} · {{Company.Currency}} · {{Branch.Name}}</div>
    <div class="tax-line">الرقم الضريبي: {{Company.TaxId}}</div>
    <div class="meta">{{Company.Address}} · {{Company.Phone}}</div>
  </div>
  <div>
    <h1>{{Document.Title}}</h1>
    <div class="meta">{{Document.Number}} · {{Document.Date}} · {{Document.State}}</div>
  </div>
</header>
<p><strong>{{Party.Name}}</strong> · {{Party.Code}} · {{Party.TaxId}} · {{Party.Phone}}</p>
<table>
  <thead>
    <tr><th>#</th><th>الصنف</th><th>الوصف</th><th>الكمية</th><th>السعر</th><th>الضريبة</th><th>الإجمالي</th></tr>
  </thead>
  <tbody>
  {{#Lines}}
    <tr><td>{{LineNo}}</td><td>{{Code}}</td><td>{{Description}}</td><td>{{Quantity}}</td><td>{{UnitPrice}}</td><td>{{TaxAmount}}</td><td>{{Amount}}</td></tr>
  {{/Lines}}
  </tbody>
</table>
<table class="tot">
  <tr><td>المجموع</td><td>{{Totals.Subtotal}}</td></tr>
  <tr><td>الخصم</td><td>{{Totals.Discount}}</td></tr>
  <tr><td>الضريبة</td><td>{{Totals.Tax}}</td></tr>
  <tr><td><strong>الصافي</strong></td><td><strong>{{Totals.Grand}}</strong></td></tr>
  <tr><td>المتبقي</td><td>{{Totals.Outstanding}}</td></tr>
</table>
<p>{{Totals.InWords}}</p>
<p>{{Footer.Notes}}</p>
{{#Legal}}
<section class="legal">
  <div class="legal-grid">
    <div>
      <div class="legal-title">{{Authority}}</div>
      <div>{{HeaderLegal}}</div>
      <div>البائع: {{SellerTaxId}} · المشتري: {{BuyerTaxId}}</div>
      <div>UUID: {{Uuid}} · إرسال: {{SubmissionId}} · {{Status}}</div>
    </div>
    <div class="qr-box"><img src="{{QrImageDataUri}}" width="120" height="120" alt="QR" /></div>
  </div>
  <div class="legal-foot">{{FooterLegal}}</div>
</section>
{{/Legal}}
<footer class="foot">
  <div class="sign">إعداد</div>
  <div class="sign">مراجعة</div>
  <div class="sign">اعتماد</div>
</footer>
<div class="page-foot">{{Company.Name}} · {{Document.Number}} · {{Document.Date}}</div>
</body>
</html>
""";
	}

	/// <summary>
	/// يُعيد تخطيط الفاتورة الضريبية الإلكترونية المصرية (ETA) نفسه.
	/// </summary>
	/// <returns>إفصاح HTML بصيغة RTL مع حقول الامتثال المصرية.</returns>
	public static string LegalCommercialHtml()
	{
		// Delegates directly to LegalEtaHtml, so any edit to the Egyptian layout also changes what
		// this method returns. BodyForSystemCode never calls it; it chooses LegalEtaHtml by itself
		// for "invoice.legal.eg".
		return LegalEtaHtml();
	}

	/// <summary>
	/// يُنتج تخطيط الفاتورة الضريبية الإلكترونية المصرية (ETA): رأس يحمل ترويسة الجهة الضريبية المصرية بالعربية والإنجليزية،
	/// ومربعي البائع والمشتري، وجدول بنود وإجماليات مع المبلغ كتابة، وبلوك امتثال يضمّ UUID وSubmissionId وQR.
	/// </summary>
	/// <returns>إفصاح HTML بصيغة RTL مُحسَّن لمسار التكامل ETA.</returns>
	public static string LegalEtaHtml()
	{
		// The page is fixed to rtl with lang="ar" and ignores Document.Direction. {{#Legal}} opens
		// twice. The first block adds UUID, submission, status, profile, phase and authority rows
		// inside the metadata table. The second adds the compliance box with the QR image. The
		// legal object's fields are therefore read in both places, and when Legal is empty both
		// blocks disappear. The UUID cells use a monospace font with ltr direction, so the
		// identifier keeps its left-to-right order inside the right-to-left page. Currency here
		// comes from Document.Currency, not Company.Currency.
		return """
<!doctype html>
<html dir="rtl" lang="ar">
<head>
<meta charset="utf-8">
<title>فاتورة ضريبية إلكترونية — {{Document.Number}}</title>
<style>
@page { size: A4; margin: 10mm; }
body { font-family: Tahoma, "Segoe UI", Arial, sans-serif; color: #111; margin: 0; font-size: 12px; }
.banner { border: 2px solid #0b3d2e; background: #f3faf6; padding: 10px 12px; margin-bottom: 12px; }
.banner h1 { margin: 0; font-size: 18px; color: #0b3d2e; }
.banner .sub { margin-top: 4px; font-size: 11px; color: #355; }
.grid2 { display: flex; gap: 12px; margin-bottom: 12px; }
.box { flex: 1; border: 1px solid #9bb; padding: 8px 10px; }
.box h3 { margin: 0 0 6px; font-size: 13px; color: #0b3d2e; border-bottom: 1px solid #cde; padding-bottom: 4px; }
.row { display: flex; justify-content: space-between; gap: 8px; margin: 3px 0; }
.label { color: #456; }
.meta-table { width: 100%; border-collapse: collapse; margin-bottom: 12px; font-size: 11px; }
.meta-table th, .meta-table td { border: 1px solid #9bb; padding: 5px 7px; text-align: right; }
.meta-table th { background: #e8f5ee; width: 28%; }
table.lines { width: 100%; border-collapse: collapse; margin: 10px 0; font-size: 11px; }
table.lines th, table.lines td { border: 1px solid #9bb; padding: 5px 6px; }
table.lines th { background: #0b3d2e; color: #fff; }
.tot { width: 320px; margin-inline-start: auto; border-collapse: collapse; font-size: 12px; }
.tot td { border: 1px solid #9bb; padding: 5px 8px; }
.tot tr:last-child td { background: #e8f5ee; font-weight: 700; }
.compliance { margin-top: 14px; border: 2px solid #0b3d2e; padding: 10px; display: flex; justify-content: space-between; gap: 12px; align-items: start; }
.compliance h3 { margin: 0 0 6px; color: #0b3d2e; font-size: 13px; }
.qr { text-align: center; }
.qr img { border: 1px solid #9bb; padding: 4px; background: #fff; }
.foot { margin-top: 16px; font-size: 10px; color: #456; text-align: center; border-top: 1px solid #9bb; padding-top: 8px; }
.signs { display: flex; justify-content: space-between; gap: 16px; margin-top: 20px; font-size: 11px; }
.sign { min-width: 140px; border-top: 1px solid #111; padding-top: 4px; text-align: center; }
.wm { position: fixed; inset: 35% 0 auto; text-align: center; font-size: 56px; color: rgba(11,61,46,0.07); font-weight: 700; }
</style>
</head>
<body>
<div class="wm">{{Document.Watermark}}</div>
<header class="banner">
  <h1>مصلحة الضرائب المصرية — منظومة الفاتورة الإلكترونية (ETA)</h1>
  <div class="sub">فاتورة ضريبية إلكترونية · Egyptian Electronic Tax Invoice · {{Document.Title}}</div>
</header>
<div class="grid2">
  <div class="box">
    <h3>بيانات البائع (Seller)</h3>
    <div class="row"><span class="label">الاسم</span><strong>{{Company.Name}}</strong></div>
    <div class="row"><span class="label">رقم التسجيل الضريبي</span><strong>{{Company.TaxId}}</strong></div>
    <div class="row"><span class="label">العنوان</span><span>{{Company.Address}}</span></div>
    <div class="row"><span class="label">الهاتف</span><span>{{Company.Phone}}</span></div>
    <div class="row"><span class="label">الفرع</span><span>{{Branch.Name}}</span></div>
  </div>
  <div class="box">
    <h3>بيانات المشتري (Buyer)</h3>
    <div class="row"><span class="label">الاسم</span><strong>{{Party.Name}}</strong></div>
    <div class="row"><span class="label">الرمز</span><span>{{Party.Code}}</span></div>
    <div class="row"><span class="label">الرقم الضريبي</span><strong>{{Party.TaxId}}</strong></div>
    <div class="row"><span class="label">الهاتف</span><span>{{Party.Phone}}</span></div>
  </div>
</div>
<table class="meta-table">
  <tr><th>رقم الفاتورة الداخلي</th><td>{{Document.Number}}</td><th>التاريخ</th><td>{{Document.Date}}</td></tr>
  <tr><th>الحالة</th><td>{{Document.State}}</td><th>العملة</th><td>{{Document.Currency}}</td></tr>
  {{#Legal}}
  <tr><th>UUID</th><td colspan="3" style="font-family:Consolas,monospace;direction:ltr;text-align:left">{{Uuid}}</td></tr>
  <tr><th>معرف الإرسال</th><td>{{SubmissionId}}</td><th>حالة الإرسال</th><td>{{Status}}</td></tr>
  <tr><th>الملف / المرحلة</th><td>{{Profile}} · المرحلة {{Phase}}</td><th>الجهة</th><td>{{Authority}}</td></tr>
  {{/Legal}}
</table>
<table class="lines">
  <thead>
    <tr>
      <th>#</th><th>كود الصنف</th><th>الوصف</th><th>الكمية</th><th>سعر الوحدة</th><th>ضريبة القيمة المضافة</th><th>الإجمالي</th>
    </tr>
  </thead>
  <tbody>
  {{#Lines}}
    <tr>
      <td>{{LineNo}}</td><td>{{Code}}</td><td>{{Description}}</td>
      <td>{{Quantity}}</td><td>{{UnitPrice}}</td><td>{{TaxAmount}}</td><td>{{Amount}}</td>
    </tr>
  {{/Lines}}
  </tbody>
</table>
<table class="tot">
  <tr><td>إجمالي قبل الضريبة</td><td>{{Totals.Subtotal}}</td></tr>
  <tr><td>الخصم</td><td>{{Totals.Discount}}</td></tr>
  <tr><td>ضريبة القيمة المضافة</td><td>{{Totals.Tax}}</td></tr>
  <tr><td>الإجمالي شامل الضريبة</td><td>{{Totals.Grand}}</td></tr>
  <tr><td>المتبقي</td><td>{{Totals.Outstanding}}</td></tr>
</table>
<p><strong>المبلغ كتابة:</strong> {{Totals.InWords}}</p>
<p>{{Footer.Notes}}</p>
{{#Legal}}
<section class="compliance">
  <div>
    <h3>بيانات الامتثال — ETA</h3>
    <div>{{HeaderLegal}}</div>
    <div>تسجيل البائع: {{SellerTaxId}} · تسجيل المشتري: {{BuyerTaxId}}</div>
    <div>UUID: <span style="font-family:Consolas,monospace;direction:ltr">{{Uuid}}</span></div>
    <div style="margin-top:6px;color:#355">{{FooterLegal}}</div>
    <div style="margin-top:6px;font-size:10px;color:#567">امسح رمز QR للتحقق عبر منظومة الفاتورة الإلكترونية المصرية.</div>
  </div>
  <div class="qr"><img src="{{QrImageDataUri}}" width="132" height="132" alt="ETA QR" /><div>QR التحقق</div></div>
</section>
{{/Legal}}
<div class="signs">
  <div class="sign">المستلم</div>
  <div class="sign">المحاسب</div>
  <div class="sign">اعتماد الشركة</div>
</div>
<div class="foot">مستند طباعة وفق متطلبات منظومة الفاتورة الإلكترونية — مصلحة الضرائب المصرية · {{Company.Name}} · {{Document.Number}}</div>
</body>
</html>
""";
	}

	/// <summary>
	/// يُنتج تخطيط الفاتورة الضريبية الإلكترونية السعودية (ZATCA): رأس «فاتورة ضريبية / Tax Invoice» ثنائي اللغة،
	/// وبطاقتا البائع والمشتري بالرقم الضريبي VAT، وجدول البنود والإجماليات، وبلوك الامتثال مع UUID والـ QR.
	/// </summary>
	/// <returns>إفصاح HTML بصيغة RTL مُحسَّن لمسار التكامل ZATCA.</returns>
	public static string LegalZatcaHtml()
	{
		// Uses the same placeholder set as LegalEtaHtml: the same Document, Company, Branch,
		// Party, Lines, Totals, Footer and Legal names, including the two {{#Legal}} blocks. One
		// data model fills both layouts, and only the static text, bilingual labels and colours
		// differ. A field added to one layout must also be supplied in the data for it to appear.
		// The .en spans and the banner's English line are styled ltr, so the Latin text reads
		// correctly next to the Arabic. The QR image is fixed at 132 by 132 pixels, the same as
		// the ETA layout.
		return """
<!doctype html>
<html dir="rtl" lang="ar">
<head>
<meta charset="utf-8">
<title>فاتورة ضريبية — {{Document.Number}}</title>
<style>
@page { size: A4; margin: 10mm; }
body { font-family: Tahoma, "Segoe UI", Arial, sans-serif; color: #1a1a1a; margin: 0; font-size: 12px; }
.banner { border: 2px solid #1b4f72; background: linear-gradient(90deg,#f4f8fc,#fff); padding: 10px 12px; margin-bottom: 12px; display: flex; justify-content: space-between; gap: 12px; align-items: center; }
.banner h1 { margin: 0; font-size: 17px; color: #1b4f72; }
.banner .en { font-size: 11px; color: #5d6d7e; direction: ltr; text-align: left; }
.badge { border: 1px solid #1b4f72; color: #1b4f72; padding: 4px 8px; font-size: 11px; font-weight: 700; white-space: nowrap; }
.grid2 { display: flex; gap: 12px; margin-bottom: 12px; }
.box { flex: 1; border: 1px solid #a9c0d4; padding: 8px 10px; }
.box h3 { margin: 0 0 6px; font-size: 13px; color: #1b4f72; }
.row { display: flex; justify-content: space-between; gap: 8px; margin: 3px 0; }
.label { color: #5d6d7e; }
.bilingual { font-size: 10px; color: #7f8c8d; }
.meta-table { width: 100%; border-collapse: collapse; margin-bottom: 12px; font-size: 11px; }
.meta-table th, .meta-table td { border: 1px solid #a9c0d4; padding: 5px 7px; text-align: right; }
.meta-table th { background: #eaf2f8; width: 26%; }
table.lines { width: 100%; border-collapse: collapse; margin: 10px 0; font-size: 11px; }
table.lines th, table.lines td { border: 1px solid #a9c0d4; padding: 5px 6px; }
table.lines th { background: #1b4f72; color: #fff; }
.tot { width: 340px; margin-inline-start: auto; border-collapse: collapse; font-size: 12px; }
.tot td { border: 1px solid #a9c0d4; padding: 5px 8px; }
.tot .en { font-size: 10px; color: #5d6d7e; direction: ltr; }
.tot tr:last-child td { background: #eaf2f8; font-weight: 700; }
.compliance { margin-top: 14px; border: 2px solid #1b4f72; padding: 10px; display: flex; justify-content: space-between; gap: 12px; align-items: start; }
.compliance h3 { margin: 0 0 6px; color: #1b4f72; font-size: 13px; }
.qr { text-align: center; }
.qr img { border: 1px solid #a9c0d4; padding: 4px; background: #fff; }
.foot { margin-top: 16px; font-size: 10px; color: #5d6d7e; text-align: center; border-top: 1px solid #a9c0d4; padding-top: 8px; }
.signs { display: flex; justify-content: space-between; gap: 16px; margin-top: 20px; font-size: 11px; }
.sign { min-width: 140px; border-top: 1px solid #1a1a1a; padding-top: 4px; text-align: center; }
.wm { position: fixed; inset: 35% 0 auto; text-align: center; font-size: 56px; color: rgba(27,79,114,0.07); font-weight: 700; }
</style>
</head>
<body>
<div class="wm">{{Document.Watermark}}</div>
<header class="banner">
  <div>
    <h1>هيئة الزكاة والضريبة والجمارك — فاتورة ضريبية إلكترونية</h1>
    <div class="en">ZATCA Electronic Tax Invoice · {{Document.Title}}</div>
  </div>
  <div class="badge">TAX INVOICE</div>
</header>
<div class="grid2">
  <div class="box">
    <h3>البائع / Seller</h3>
    <div class="row"><span class="label">الاسم Name</span><strong>{{Company.Name}}</strong></div>
    <div class="row"><span class="label">الرقم الضريبي VAT</span><strong>{{Company.TaxId}}</strong></div>
    <div class="row"><span class="label">العنوان Address</span><span>{{Company.Address}}</span></div>
    <div class="row"><span class="label">الهاتف Phone</span><span>{{Company.Phone}}</span></div>
    <div class="row"><span class="label">الفرع Branch</span><span>{{Branch.Name}}</span></div>
  </div>
  <div class="box">
    <h3>المشتري / Buyer</h3>
    <div class="row"><span class="label">الاسم Name</span><strong>{{Party.Name}}</strong></div>
    <div class="row"><span class="label">الرمز Code</span><span>{{Party.Code}}</span></div>
    <div class="row"><span class="label">الرقم الضريبي VAT</span><strong>{{Party.TaxId}}</strong></div>
    <div class="row"><span class="label">الهاتف Phone</span><span>{{Party.Phone}}</span></div>
  </div>
</div>
<table class="meta-table">
  <tr><th>رقم الفاتورة Invoice No.</th><td>{{Document.Number}}</td><th>التاريخ Date</th><td>{{Document.Date}}</td></tr>
  <tr><th>الحالة Status</th><td>{{Document.State}}</td><th>العملة Currency</th><td>{{Document.Currency}}</td></tr>
  {{#Legal}}
  <tr><th>UUID / IRN</th><td colspan="3" style="font-family:Consolas,monospace;direction:ltr;text-align:left">{{Uuid}}</td></tr>
  <tr><th>مرجع الإرسال</th><td>{{SubmissionId}}</td><th>حالة الاعتماد</th><td>{{Status}}</td></tr>
  <tr><th>الملف / المرحلة</th><td>{{Profile}} · Phase {{Phase}}</td><th>الجهة</th><td>{{Authority}}</td></tr>
  {{/Legal}}
</table>
<table class="lines">
  <thead>
    <tr>
      <th>#</th><th>الصنف Item</th><th>الوصف Description</th><th>الكمية Qty</th><th>السعر Price</th><th>الضريبة VAT</th><th>الإجمالي Amount</th>
    </tr>
  </thead>
  <tbody>
  {{#Lines}}
    <tr>
      <td>{{LineNo}}</td><td>{{Code}}</td><td>{{Description}}</td>
      <td>{{Quantity}}</td><td>{{UnitPrice}}</td><td>{{TaxAmount}}</td><td>{{Amount}}</td>
    </tr>
  {{/Lines}}
  </tbody>
</table>
<table class="tot">
  <tr><td>المجموع الفرعي <span class="en">Subtotal</span></td><td>{{Totals.Subtotal}}</td></tr>
  <tr><td>الخصم <span class="en">Discount</span></td><td>{{Totals.Discount}}</td></tr>
  <tr><td>ضريبة القيمة المضافة <span class="en">VAT</span></td><td>{{Totals.Tax}}</td></tr>
  <tr><td>الإجمالي شامل الضريبة <span class="en">Total incl. VAT</span></td><td>{{Totals.Grand}}</td></tr>
  <tr><td>المتبقي <span class="en">Outstanding</span></td><td>{{Totals.Outstanding}}</td></tr>
</table>
<p><strong>المبلغ كتابة / Amount in words:</strong> {{Totals.InWords}}</p>
<p>{{Footer.Notes}}</p>
{{#Legal}}
<section class="compliance">
  <div>
    <h3>امتثال ZATCA · Compliance</h3>
    <div>{{HeaderLegal}}</div>
    <div>VAT البائع: {{SellerTaxId}} · VAT المشتري: {{BuyerTaxId}}</div>
    <div>UUID: <span style="font-family:Consolas,monospace;direction:ltr">{{Uuid}}</span></div>
    <div style="margin-top:6px;color:#5d6d7e">{{FooterLegal}}</div>
    <div class="bilingual" style="margin-top:6px">رمز QR وفق مواصفات ZATCA (TLV) — المرحلة الأولى / الثانية حسب حالة الاعتماد.</div>
  </div>
  <div class="qr"><img src="{{QrImageDataUri}}" width="132" height="132" alt="ZATCA QR" /><div>ZATCA QR</div></div>
</section>
{{/Legal}}
<div class="signs">
  <div class="sign">المستلم / Received</div>
  <div class="sign">المحاسب / Accountant</div>
  <div class="sign">الاعتماد / Approved</div>
</div>
<div class="foot">مستند طباعة وفق متطلبات الفاتورة الإلكترونية — هيئة الزكاة والضريبة والجمارك (ZATCA) · {{Company.Name}} · {{Document.Number}}</div>
</body>
</html>
""";
	}

	/// <summary>
	/// يُنتج تخطيط HTML مختصَراً بالعربية للاستخدام السريع: ترويسة مصغّرة وبنود بلا أعمدة تفصيلية زائدة، مع الحقول القانونية حين تتوفّر.
	/// </summary>
	/// <returns>إفصاح HTML بصيغة RTL.</returns>
	public static string CompactHtml()
	{
		// Chosen for any code ending in ".compact.ar", whatever its prefix. Compared with
		// CommercialHtml, it has no watermark, and its line rows omit LineNo and TaxAmount; the
		// code and the description share one cell. Of the totals it shows only Grand and InWords,
		// so Subtotal, Discount, Tax and Outstanding are never printed here. The {{#Legal}} block
		// reads only Authority, Profile, HeaderLegal, FooterLegal and QrImageDataUri, with an
		// 88-pixel QR image and no UUID or submission fields. Direction again comes from
		// Document.Direction.
		return """
<!doctype html>
<html dir="{{Document.Direction}}">
<head>
<meta charset="utf-8">
<title>{{Document.Number}}</title>
<style>
@page { size: A4; margin: 8mm; }
body { font-family: Tahoma, Arial, sans-serif; font-size: 11px; color: #122033; margin: 0; }
.doc-head { display: flex; justify-content: space-between; gap: 10px; border-bottom: 1px solid #163a72; padding-bottom: 6px; margin-bottom: 8px; }
.brand { font-size: 14px; font-weight: 700; color: #163a72; }
.meta { font-size: 10px; color: #5b6b7c; }
h1 { font-size: 14px; margin: 0 0 4px; }
table { width: 100%; border-collapse: collapse; margin: 8px 0; }
td, th { border-bottom: 1px solid #ccc; padding: 3px 4px; text-align: start; }
.legal { margin-top: 10px; border: 1px solid #163a72; padding: 6px; font-size: 10px; display: flex; justify-content: space-between; gap: 8px; }
.foot { margin-top: 14px; font-size: 10px; color: #5b6b7c; display: flex; justify-content: space-between; gap: 12px; }
.sign { min-width: 100px; border-top: 1px solid #122033; padding-top: 4px; text-align: center; }
.page-foot { margin-top: 8px; font-size: 9px; color: #5b6b7c; text-align: center; }
</style>
</head>
<body>
<header class="doc-head">
  <div>
    <div class="brand">{{Company.Name}}</div>
    <div class="meta">ضريبي: {{Company.TaxId}} · {{Company.Country}} · {{Branch.Name}}</div>
  </div>
  <div>
    <h1>{{Document.Title}} {{Document.Number}}</h1>
    <div class="meta">{{Document.Date}} · {{Document.State}} · {{Document.Currency}}</div>
  </div>
</header>
<p>{{Party.Name}} · {{Party.TaxId}}</p>
<table>
  <thead><tr><th>صنف</th><th>كمية</th><th>سعر</th><th>قيمة</th></tr></thead>
  <tbody>
  {{#Lines}}
    <tr><td>{{Code}} {{Description}}</td><td>{{Quantity}}</td><td>{{UnitPrice}}</td><td>{{Amount}}</td></tr>
  {{/Lines}}
  </tbody>
</table>
<p>الإجمالي {{Totals.Grand}} · {{Totals.InWords}}</p>
<p>{{Footer.Notes}}</p>
{{#Legal}}
<section class="legal">
  <div>
    <div>{{Authority}} · {{Profile}}</div>
    <div>{{HeaderLegal}}</div>
    <div>{{FooterLegal}}</div>
  </div>
  <div><img src="{{QrImageDataUri}}" width="88" height="88" alt="QR" /></div>
</section>
{{/Legal}}
<footer class="foot">
  <div class="sign">إعداد</div>
  <div class="sign">مراجعة</div>
  <div class="sign">اعتماد</div>
</footer>
<div class="page-foot">{{Company.Name}} · {{Document.Number}}</div>
</body>
</html>
""";
	}
}
