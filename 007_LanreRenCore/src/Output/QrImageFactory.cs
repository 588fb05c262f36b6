using QRCoder;

namespace LanreRen.Core.Output;

/// <summary>
/// يحوّل نص رمز الاستجابة السريعة إلى صورة PNG مضمّنة في ما تولّده القوالب. الرمز هنا عام
/// من دون ترميز TLV لأي جهة.
/// </summary>
public static class QrImageFactory
{
	/// <summary>
	/// يُنتج صورة PNG مرمّزة كرابط بيانات جاهز لإدخاله في وسم صورة في HTML.
	/// </summary>
	/// <param name="payload">محتوى الرمز.</param>
	/// <returns>رابط بيانات أو سلسلة فارغة إذا كان المحتوى فارغاً.</returns>
	public static string ToPngDataUri(string payload)
	{
		// Blank and whitespace-only payloads return an empty string rather than encoding a
		// meaningless symbol, so the image source in a template is simply left empty.
		if (string.IsNullOrWhiteSpace(payload))
		{
			return string.Empty;
		}
		using QRCodeGenerator generator = new();
		using QRCodeData data = generator.CreateQrCode(payload, QRCodeGenerator.ECCLevel.M);
		// Error correction level M lets the symbol stay readable with roughly 15% of it damaged or
		// covered, which balances scan tolerance against symbol size.
		PngByteQRCode png = new(data);
		// The argument is the number of pixels per module. A 25-module symbol comes out 100 pixels
		// wide, plus the quiet zone the library adds.
		byte[] bytes = png.GetGraphic(4);
		return "data:image/png;base64," + Convert.ToBase64String(bytes);
	}
}
