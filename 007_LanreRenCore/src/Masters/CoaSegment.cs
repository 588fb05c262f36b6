namespace LanreRen.Core.Masters;

public sealed class CoaDimensionValue
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }

    /// <summary>
    /// Code of the segment the item belongs to.
    /// </summary>
    public string SegmentCode { get; set; } = string.Empty;

    /// <summary>Stable source key.</summary>
    public string SourceKey { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string NameAr { get; set; } = string.Empty;
    public string Status { get; set; } = "Active";
    public DateTimeOffset CreatedAt { get; set; }
}

public static class CoaDimensionRegistry
{
    /// <summary>The neutral Unassigned code (0…0) of a segment width.</summary>
    public static string Unassigned(int width) => new('0', Math.Max(1, width));

    /// <summary>Normalized source key: trimmed and uppercased.</summary>
    public static string Normalize(string? sourceKey) => (sourceKey ?? string.Empty).Trim().ToUpperInvariant();

    /// <summary>Strips neutral separators from a code (e.g. QC-ACTIVITY-003 → QCACTIVITY003) and trims.</summary>
    public static string StripSeparators(string? value)
        => new string((value ?? string.Empty).Trim().Where(c => c is not ' ' and not '-' and not '.' and not '/').ToArray());

    /// <summary>
    /// Canonical neutral code: an in-range numeric string zero-filled to <paramref name="width"/>;
    /// null when not representable at that width.
    /// </summary>
    public static string? AsNumericCode(string? value, int width)
    {
        // Digits are checked after trimming, so surrounding spaces are accepted but inner
        // separators make the value unrepresentable.
        var v = (value ?? string.Empty).Trim();
        // A value longer than the width is rejected rather than truncated, so "1234" at width 3
        // gives null.
        if (v.Length == 0 || v.Length > Math.Max(1, width) || !v.All(char.IsDigit)) return null;
        return v.PadLeft(Math.Max(1, width), '0');
    }

    /// <summary>
    /// First unused neutral numeric code of <paramref name="width"/> within the given item set.
    /// </summary>
    public static LanreRen.BuildingBlocks.Result<string> NextCode(IEnumerable<CoaDimensionValue> existing, int width)
    {
        // Codes that do not parse as numbers are ignored, so they never block a numeric slot.
        var used = new HashSet<long>();
        foreach (var item in existing)
            if (long.TryParse(item.Code, out var n)) used.Add(n);

        // Width 3 gives capacity 999; zero is skipped because the loop starts at 1, leaving it as
        // the Unassigned code.
        var capacity = width <= 0 ? long.MaxValue : (long)Math.Pow(10, width) - 1;
        // used.Add doubles as the membership test, returning the lowest gap: with 001 and 003
        // taken, 002 comes back.
        for (long n = 1; n <= capacity; n++)
            if (used.Add(n))
                return LanreRen.BuildingBlocks.Result<string>.Ok(n.ToString(new string('0', Math.Max(1, width))));

        // Reached only when every code from 1 to capacity is taken.
        return LanreRen.BuildingBlocks.Result<string>.Fail("VALIDATION", $"نفدت الأكواد المتاحة للعنصر بعرض {width} خانات — وسّع عرض العنصر.");
    }

    /// <summary>Width of a segment (configured in COA Segment Design), or the neutral default.</summary>
    public static int WidthOf(IReadOnlyList<CoaSegmentDefinition> segments, string segmentCode)
    {
        // The segment code is matched case-insensitively; a missing segment or a non-positive
        // width falls back to 2.
        var width = segments.FirstOrDefault(s => string.Equals(s.Code, segmentCode, StringComparison.OrdinalIgnoreCase))?.Width;
        return width is > 0 ? width.Value : 2;
    }
}
