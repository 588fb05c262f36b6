using System.Text.Json;

namespace LanreRen.Core.Masters;

/// <summary>
/// سياسة الترقيم — تُقرأ من <c>COAStructure.Settings</c>.
/// <list type="bullet">
///   <item><description><b>numeric (مستقلة/تجريبية)</b>: رقم واحد بلا محدّد؛ الأبناء توسيعٌ رقمي لرقم الأب.</description></item>
///   <item><description><b>segmented (مقطّعة)</b>: مقاطع مفصولة بمحدّد بعرض ثابت.</description></item>
/// </list>
/// </summary>
public sealed class CoaNumberingPolicy
{
    /// <summary><c>numeric</c> (مستقلة/تجريبية) أو <c>segmented</c> (مقطّعة).</summary>
    public string Method { get; set; } = "numeric";

    /// <summary>أدنى عرض لرقم الحساب في الترقيم المسطّح (4 افتراضياً).</summary>
    public int MinLeafWidth { get; set; } = 4;

    /// <summary>المسافة بين الأرقام عند الإسناد التلقائي (1 = متتالية؛ 10 = عقود).</summary>
    public int IncrementBy { get; set; } = 1;

    /// <summary>إسناد الرقم تلقائياً عند إضافة حساب.</summary>
    public bool AutoGenerate { get; set; } = true;

    /// <summary>السماح بتعديل الرقم المحلي يدوياً قبل الحفظ.</summary>
    public bool AllowManualOverride { get; set; } = true;

    /// <summary>محدّد المقاطع — مقطّعة فقط.</summary>
    public string SegmentSeparator { get; set; } = "-";

    /// <summary>عرض كل مقطع بالأحرف — مقطّعة فقط.</summary>
    public int SegmentWidth { get; set; } = 2;

    /// <summary>ينسب رقماً غير مستخدم داخل الفجوات بين الإخوة بدل آخر مستخدم + الخطوة.</summary>
    public bool ReuseGaps { get; set; }

    /// <summary>الحساب الطبيعي التفصيلي 8 أرقام (natural_account ثماني الخانات).</summary>
    public bool EnforceNatural8Digits { get; set; }

    /// <summary>
    /// Returns a new instance on every read, so FromSettings can mutate it without affecting other
    /// callers.
    /// </summary>
    public static CoaNumberingPolicy Default => new();

    /// <summary>
    /// With enforcement the effective width is at least 8 even when MinLeafWidth was set lower
    /// directly.
    /// </summary>
    public int EffectiveMinLeafWidth
        => EnforceNatural8Digits ? Math.Max(MinLeafWidth, CoaNumberingEngine.NaturalPostingDigitLength) : MinLeafWidth;

    public static CoaNumberingPolicy FromSettings(JsonElement? settings)
    {
        var policy = Default;
        // Missing settings or anything other than a JSON object give the full defaults.
        if (!settings.HasValue || settings.Value.ValueKind != JsonValueKind.Object)
        {
            return policy;
        }

        var json = settings.Value;
        if (json.TryGetProperty("numberingMethod", out var methodElement) && methodElement.ValueKind == JsonValueKind.String)
        {
            policy.Method = methodElement.GetString() ?? policy.Method;
        }

        // Non-integer, zero or negative widths are ignored and the default kept; the same holds
        // for incrementBy and segmentWidth.
        if (json.TryGetProperty("minLeafWidth", out var widthElement) && widthElement.ValueKind == JsonValueKind.Number && widthElement.TryGetInt32(out var width) && width > 0)
        {
            policy.MinLeafWidth = width;
        }

        if (json.TryGetProperty("incrementBy", out var stepElement) && stepElement.ValueKind == JsonValueKind.Number && stepElement.TryGetInt32(out var step) && step > 0)
        {
            policy.IncrementBy = step;
        }

        if (json.TryGetProperty("autoGenerate", out var autoElement))
        {
            // Present but not literally true (e.g. the string "true") turns auto-generation off.
            policy.AutoGenerate = autoElement.ValueKind == JsonValueKind.True;
        }

        if (json.TryGetProperty("allowManualOverride", out var manualElement))
        {
            // Unlike the other flags, manual override stays on unless the value is literally
            // false.
            policy.AllowManualOverride = manualElement.ValueKind != JsonValueKind.False;
        }

        if (json.TryGetProperty("reuseGaps", out var reuseElement))
        {
            policy.ReuseGaps = reuseElement.ValueKind == JsonValueKind.True;
        }

        // A blank separator string is ignored, so the stored separator is never empty from
        // settings.
        if (json.TryGetProperty("segmentSeparator", out var sepElement) && sepElement.ValueKind == JsonValueKind.String)
        {
            var separator = sepElement.GetString();
            if (!string.IsNullOrWhiteSpace(separator))
            {
                policy.SegmentSeparator = separator;
            }
        }

        if (json.TryGetProperty("segmentWidth", out var segWidthElement) && segWidthElement.ValueKind == JsonValueKind.Number && segWidthElement.TryGetInt32(out var segWidth) && segWidth > 0)
        {
            policy.SegmentWidth = segWidth;
        }

        if (json.TryGetProperty("enforceNatural8Digits", out var naturalElement))
        {
            policy.EnforceNatural8Digits = naturalElement.ValueKind == JsonValueKind.True;
        }

        // Applied after all fields are read so the 8-digit width wins over a smaller minLeafWidth
        // regardless of property order.
        if (policy.EnforceNatural8Digits && policy.MinLeafWidth < CoaNumberingEngine.NaturalPostingDigitLength)
        {
            policy.MinLeafWidth = CoaNumberingEngine.NaturalPostingDigitLength;
        }

        return policy;
    }

    /// <summary>معاينة مثال من 4 مستويات لشاشة الإعدادات.</summary>
    public IReadOnlyList<string> PreviewSamples()
        => CoaNumberingEngine.PreviewChain(this);
}
