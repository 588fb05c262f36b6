/*
 * Proposes and checks local account codes under a parent account, picking between two schemes by
 * the policy's Method. SuggestNext fills in a default policy when none is given, then hands off to
 * SuggestNumeric or SuggestSegmented. Both read sibling codes through AccountNumbering.NaturalCode
 * and turn them into numbers. Each then takes either the smallest free step value within the
 * siblings' span or the largest plus the step, and fails when the result equals a sibling's code.
 * ValidateLocalFormat checks a typed code, and PreviewChain builds sample chains for the settings
 * screen; everything is static with no shared state.
 */
using System.Text.Json;
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Masters;

/// <summary>
/// محرك ترقيم الحسابات — <b>مسطّح</b> (مستقلّة/تجريبيّة) أو <b>مقطّع</b> (مقطّعة) بحسب سياسة الترقيم.
/// <para>
/// <b>المسطّح</b> يتمدد رقمياً من رقم الأب أو من أكبر الإخوة، ضمن نطاق الأب إن وُجد.
/// </para>
/// <para>
/// <b>المقطّع</b> يُبنى على الأب: يُلحق بالأب مقطعٌ جديد بعد المحدّد — إن كان الأب
/// <c>1-10</c> فالأبناء <c>1-10-01</c>، <c>1-10-02</c>، … — بعرض المقطع المحدّد في السياسة.
/// </para>
/// </summary>
public static class CoaNumberingEngine
{
    /// <summary>الخانات المطلوبة للحساب الطبيعي 8 أرقام في النموذج المسطّح.</summary>
    public const int NaturalPostingDigitLength = 8;

    /// <summary>
    /// Any Method other than "segmented" in any letter case, including unknown or misspelled
    /// values, goes down the flat numeric path.
    /// </summary>
    public static bool IsSegmented(CoaNumberingPolicy policy)
        => string.Equals(policy.Method, "segmented", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// يقترح الرقم المحلي للحساب الجديد تحت أب بحسب سياسة الترقيم — كلاهما يدعم الفجوات
    /// (Reuse gaps): نأخذ أصغر قيمة غير مستخدمة ضمن الأبناء بخطوة
    /// <see cref="CoaNumberingPolicy.IncrementBy"/> من أصغر إلى أكبر إخوة. فإذا حُذف الابن
    /// <c>110103</c> بين <c>110101</c> و<c>110105</c> فالتالي يصبح <c>110103</c> لا
    /// <c>110106</c> (ومع <c>IncrementBy=2</c>: حُذف <c>1-7</c> بين <c>1-5</c> و<c>1-9</c> فالتالي
    /// <c>1-7</c>). مع <c>ReuseGaps=false</c> يُسند إلى بعد الابن الأكبر بحدود الخطوة.
    /// </summary>
    public static Result<string> SuggestNext(
        Account parent,
        IReadOnlyCollection<Account> siblings,
        CoaNumberingPolicy? policy = null)
    {
        // A null policy becomes a fresh default: numeric, step 1, minimum width 4, no gap reuse
        // and no 8-digit rule.
        policy ??= CoaNumberingPolicy.Default;
        if (!IsSegmented(policy))
        {
            return SuggestNumeric(parent, siblings, policy);
        }

        return SuggestSegmented(parent, siblings, policy);
    }

    /// <summary>يتحقق أنّ كود "محلي" متّسق مع سياسة الترقيم.</summary>
    public static Result ValidateLocalFormat(string localCode, CoaNumberingPolicy policy, string? accountKind = null)
    {
        // Null, empty and whitespace-only input all end in the same "required" failure.
        var code = localCode?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(code))
        {
            return Result.Fail("VALIDATION", "الرقم المحلي للحساب مطلوب.");
        }

        if (code.Contains('/'))
        {
            return Result.Fail("VALIDATION", "استخدم الرقم المحلي فقط بدون بادئة الشركة/الفرع.");
        }

        // The 8-digit rule applies only when the kind is "Posting" and the policy enforces it. For
        // example, "1101" fails as a Posting account but passes this check for any other kind.
        var isPosting = string.Equals(accountKind, "Posting", StringComparison.OrdinalIgnoreCase);
        if (policy.EnforceNatural8Digits && isPosting)
        {
            if (code.Length != NaturalPostingDigitLength || !code.All(char.IsDigit))
            {
                return Result.Fail("VALIDATION", "الحساب التفصيلي يجب أن يكون 8 أرقام بالضبط (Natural Account).");
            }
        }

        if (IsSegmented(policy))
        {
            var sep = NormalizeSeparator(policy.SegmentSeparator);
            // RemoveEmptyEntries drops empty pieces, so "1--10" yields ["1","10"] and passes. A
            // code made only of separators yields no parts and fails.
            var parts = code.Split(sep, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return Result.Fail("VALIDATION", "صيغة الترقيم المقطّع غير صالحة.");
            }

            foreach (var part in parts)
            {
                if (part.Length == 0 || !part.All(char.IsDigit))
                {
                    return Result.Fail("VALIDATION", "كل مقطع في الترقيم المقطّع يجب أن يكون رقماً.");
                }
            }

            return Result.Ok();
        }

        return Result.Ok();
    }

    /// <summary>
    /// معاينة مسار من الجذر إلى عدة مستويات (غير محفوظة) لشاشة الإعدادات.
    /// </summary>
    public static IReadOnlyList<string> PreviewChain(CoaNumberingPolicy policy, int depth = 4)
    {
        // Depth is kept within 2 to 6. It is used only by the segmented branch; the numeric branch
        // always returns four entries.
        depth = Math.Clamp(depth, 2, 6);
        if (IsSegmented(policy))
        {
            var sep = NormalizeSeparator(policy.SegmentSeparator);
            var width = Math.Max(1, policy.SegmentWidth);
            var chain = new List<string> { "1" };
            var current = "1";
            for (var level = 1; level < depth; level++)
            {
                // With separator "-", width 2 and depth 4, this yields "1", "1-01", "1-01-01",
                // "1-01-01-01".
                current = $"{current}{sep}{1.ToString().PadLeft(width, '0')}";
                chain.Add(current);
            }

            return chain;
        }

        // When 8 digits are enforced, EffectiveMinLeafWidth is at least 8, so the third entry
        // becomes "00001101" and the fourth is the fixed "11100101". With width 4 and no
        // enforcement, the result is "1", "11", "1101", "110101".
        var leafWidth = Math.Max(1, policy.EffectiveMinLeafWidth);
        return new[]
        {
            "1",
            "11",
            "1101".PadLeft(Math.Max(leafWidth, 4), '0'),
            policy.EnforceNatural8Digits
                ? "11100101"
                : "110101".PadLeft(Math.Max(leafWidth + 2, 6), '0'),
        };
    }

    // ------------------------------------------------------------------
    // المسطّح: تمدّد رقمي من الأب أو من أكبر الإخوة.
    // ------------------------------------------------------------------

    private static Result<string> SuggestNumeric(
        Account parent,
        IReadOnlyCollection<Account> siblings,
        CoaNumberingPolicy policy)
    {
        // An IncrementBy of zero or less is treated as 1, so the gap loops below always move
        // forward.
        var step = Math.Max(1, policy.IncrementBy);
        var minWidth = policy.EffectiveMinLeafWidth;

        var parentCode = AccountNumbering.NaturalCode(parent);
        // Siblings whose code is empty or holds anything other than ASCII digits are ignored. The
        // rest are parsed to long and sorted ascending, so used[0] and used[^1] are the smallest
        // and largest.
        var used = siblings
            .Select(AccountNumbering.NaturalCode)
            .Where(code => code.Length > 0 && code.All(c => c >= '0' && c <= '9'))
            .Select(code => (Raw: code, Value: long.Parse(code)))
            .OrderBy(x => x.Value)
            .ToList();

        long nextValue;
        int suggestedWidth;
        if (used.Count > 0)
        {
            // Width takes the longest sibling code, the parent code and the minimum width into
            // account, so leading zeros survive. Siblings "0101" and "0102" keep width 4 even
            // though 102 has only three digits.
            suggestedWidth = Math.Max(used.Max(x => x.Raw.Length), Math.Max(parentCode.Length, minWidth));
            if (policy.ReuseGaps)
            {
                // نأخذ أصغر فجوة بقياس IncrementBy بين الإخوة، ضمن امتداد [أصغر أخ، أكبر أخ] فقط.
                // إن لم تُوجد فجوة نسنده بعد الأكبر بمقدار الخطوة.
                var usedVals = used.Select(x => x.Value).ToHashSet();
                var lo = used[0].Value;
                var hi = used[^1].Value;
                long? gap = null;
                // Only values lo, lo+step, lo+2·step … are tried. With siblings 110101 and 110105
                // and step 2, 110103 is found; with step 1, 110102 is found. A value off that grid
                // is never picked here.
                for (var v = lo; v <= hi; v += step)
                {
                    if (!usedVals.Contains(v))
                    {
                        gap = v;
                        break;
                    }
                }

                // When every grid value up to the largest sibling is taken, the next code goes one
                // step past the largest.
                nextValue = gap ?? (hi + step);
            }
            else
            {
                // With gap reuse off, holes are never filled; the next value is always the largest
                // sibling plus the step.
                var (lastRaw, lastValue) = used.MaxBy(x => x.Value);
                nextValue = lastValue + step;
                suggestedWidth = Math.Max(lastRaw.Length, suggestedWidth);
            }
        }
        else if (parentCode.All(char.IsDigit) && long.TryParse(parentCode, out var parentValue))
        {
            // With no siblings, the parent is shifted left by at least one digit. Parent "11" with
            // width 4 gives 11×100 = 1100. Parent "1101" with width 4 gives 11010, five digits.
            suggestedWidth = Math.Max(minWidth, parentCode.Length);
            nextValue = parentValue * (long)Math.Pow(10, Math.Max(1, suggestedWidth - parentCode.Length));
            // This is true only for a parent value of 0, since 0 times any power of ten is still
            // 0; the step is then used, so parent "0" gives 1.
            if (nextValue == parentValue)
            {
                nextValue = parentValue + step;
            }
        }
        else
        {
            return Result.Fail<string>("VALIDATION", "لا يمكن اقتراح رقم لهذا الأب.");
        }

        // A value above the parent's RangeTo means the parent's range is full. A missing or
        // non-numeric bound skips this check.
        if (TryParseBound(parent.RangeTo, out var upper) && nextValue > upper)
        {
            return Result.Fail<string>("CONFLICT", "امتلأ نطاق أرقام هذا الحساب التجميعي.");
        }

        // A value below RangeFrom is raised to RangeFrom. The duplicate check further down still
        // compares the result with the siblings.
        if (TryParseBound(parent.RangeFrom, out var lower) && nextValue < lower)
        {
            nextValue = lower;
        }

        var code = nextValue.ToString().PadLeft(Math.Max(suggestedWidth, minWidth), '0');
        // When 8 digits are enforced, the code either fails here for being too long or is
        // left-padded up to exactly 8 digits.
        if (policy.EnforceNatural8Digits && code.Length > NaturalPostingDigitLength)
        {
            return Result.Fail<string>(
                "CONFLICT",
                $"تجاوز الرقم المقترح {NaturalPostingDigitLength} خانات. وسّع الهيكل أو اختر أباً أقصر.");
        }

        if (policy.EnforceNatural8Digits && code.Length < NaturalPostingDigitLength)
        {
            code = code.PadLeft(NaturalPostingDigitLength, '0');
        }

        // The final code string is compared with each sibling's raw code, so a sibling stored with
        // different padding does not count as a clash.
        if (siblings.Any(s => string.Equals(AccountNumbering.NaturalCode(s), code, StringComparison.OrdinalIgnoreCase)))
        {
            return Result.Fail<string>("CONFLICT", "الرقم المقترح مستخدم.");
        }

        return Result.Ok(code);
    }

    // ------------------------------------------------------------------
    // المقطّع: الأبناء يأخذون رقم الأب ثم المحدّد ثم مقطعاً جديداً بعرض المقطع المحدّد.
    // ------------------------------------------------------------------

    private static Result<string> SuggestSegmented(
        Account parent,
        IReadOnlyCollection<Account> siblings,
        CoaNumberingPolicy policy)
    {
        var sep = NormalizeSeparator(policy.SegmentSeparator);
        var width = Math.Max(1, policy.SegmentWidth);
        var step = Math.Max(1, policy.IncrementBy);

        var parentLocal = AccountNumbering.NaturalCode(parent);
        // Without a usable parent code there is no prefix to build on, so this fails at once.
        if (string.IsNullOrWhiteSpace(parentLocal))
        {
            return Result.Fail<string>("VALIDATION", "لا يمكن اقتراح رقم بدون حساب أب.");
        }

        // The prefix is the parent code plus the separator; parent "1-10" gives the prefix
        // "1-10-".
        var prefix = parentLocal + sep;
        var usedSegments = siblings
            .Select(AccountNumbering.NaturalCode)
            .Where(code => !string.IsNullOrWhiteSpace(code))
            .Select(code =>
            {
                // A sibling "1-10-03" gives "03", which parses to 3. A sibling equal to the parent
                // yields an empty string, which the filter below drops.
                if (code.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return code[prefix.Length..];
                }

                if (string.Equals(code, parentLocal, StringComparison.OrdinalIgnoreCase))
                {
                    return string.Empty;
                }

                // A sibling that does not start with the prefix contributes its last segment, so
                // "2-05" gives "05". A code with no separator contributes itself whole.
                var parts = code.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                return parts.Length == 0 ? code : parts[^1];
            })
            .Where(part => part.Length > 0 && part.All(c => c >= '0' && c <= '9'))
            .Select(part => int.Parse(part))
            .OrderBy(v => v)
            .ToList();

        int nextRaw;
        if (usedSegments.Count > 0)
        {
            if (policy.ReuseGaps)
            {
                var used = usedSegments.ToHashSet();
                var lo = usedSegments[0];
                var hi = usedSegments[^1];
                var gap = -1;
                // Same grid search as the numeric path. Used segments 1, 2 and 4 with step 1 give
                // 3; segments 1 and 2 give 3 through hi + step.
                for (var v = lo; v <= hi; v += step)
                {
                    if (!used.Contains(v))
                    {
                        gap = v;
                        break;
                    }
                }

                nextRaw = gap < 0 ? hi + step : gap;
            }
            else
            {
                nextRaw = usedSegments[^1] + step;
            }
        }
        else
        {
            // The first child gets the step itself. With width 2 and step 1, parent "1-10" gets
            // "1-10-01".
            nextRaw = step;
        }

        // PadLeft only adds zeros and never cuts, so segment 100 with width 2 stays "100".
        var child = nextRaw.ToString().PadLeft(width, '0');
        var childLocal = prefix + child;

        var dupe = siblings.Any(s =>
            string.Equals(AccountNumbering.NaturalCode(s), childLocal, StringComparison.OrdinalIgnoreCase));
        if (dupe)
        {
            return Result.Fail<string>("CONFLICT", "الرقم المقترح مستخدم.");
        }

        return Result.Ok(childLocal);
    }

    /// <summary>
    /// Null, empty or whitespace separators become "-", and surrounding spaces are trimmed, so " /
    /// " becomes "/".
    /// </summary>
    private static string NormalizeSeparator(string? separator)
    {
        var value = separator?.Trim();
        return string.IsNullOrEmpty(value) ? "-" : value;
    }

    /// <summary>
    /// When false, number is 0. An empty or non-digit bound therefore turns off the matching range
    /// check in SuggestNumeric.
    /// </summary>
    private static bool TryParseBound(string? value, out long number)
    {
        number = 0;
        return !string.IsNullOrWhiteSpace(value)
            && value.All(char.IsDigit)
            && long.TryParse(value, out number);
    }
}
