/*
 * Scores an activity's product depth by starting at 100 and deducting for blueprint validation
 * errors, nav items without screen entitlement, a missing operational vertical, and inventory
 * disabled in stock-handling categories. The score is then mapped to a GREEN, YELLOW or RED tier,
 * along with a semicolon-joined, de-duplicated list of gaps.
 */
namespace LanreRen.Core.Activity;

/// <summary>عمق منتج النشاط (بروفايل ⊕ تشغيل ⊕ إثبات).</summary>
public static class ActivityProductDepth
{
    public sealed record ProductDepthResult(string Tier, int Score, string GapSummary);

    /// <summary>
    /// Derives the vertical and its required screen count from the profile, then delegates to the
    /// overload below.
    /// </summary>
    public static ProductDepthResult Classify(ActivityNode node, ActivityProfile profile)
    {
        var vertical = ActivityOperationalBlueprint.VerticalKind(profile);
        var verticalScreens = ActivityOperationalBlueprint.RequiredVerticalScreens(profile).Count;
        return Classify(node, profile, vertical, verticalScreens);
    }

    /// <summary>Programmatic classification (fleet report).</summary>
    public static ProductDepthResult Classify(
        ActivityNode node,
        ActivityProfile profile,
        OperationalVerticalKind vertical,
        int verticalScreenCount)
    {
        var gaps = new List<string>();
        var blueprintErrors = ActivityOperationalBlueprint.ValidateProfile(profile);
        var coverage = ActivityScreenCoverage.Analyze(profile);

        var score = 100;
        if (blueprintErrors.Count > 0)
        {
            // Costs 5 per error, capped at 50: 3 errors cost 15, and 12 errors cost 50.
            score -= Math.Min(50, blueprintErrors.Count * 5);
            gaps.Add($"blueprint: {blueprintErrors.Count} screen(s)");
        }

        if (coverage.NavItemsMissingScreenEntitlement.Count > 0)
        {
            score -= 25;
            gaps.Add($"nav entitlement: {coverage.NavItemsMissingScreenEntitlement.Count}");
        }

        // Construction-family codes escape this penalty. When a vertical exists, its screen count
        // is only noted in the gaps and costs nothing.
        if (vertical == OperationalVerticalKind.None && !ActivityOperationalBlueprint.IsConstructionFamily(node.Code))
        {
            score -= 20;
            gaps.Add("no operational vertical");
        }
        else if (verticalScreenCount > 0)
            gaps.Add($"{vertical} ({verticalScreenCount} V-screens)");

        if (!profile.Features.Inventory
            && node.Category is "commerce" or "agriculture" or "logistics" or "industry")
        {
            score -= 15;
            gaps.Add("inventory not enabled on profile");
        }

        score = Math.Clamp(score, 0, 100);
        // Worked example: 3 blueprint errors plus missing nav entitlement gives 100−15−25=60, RED;
        // an inventory gap alone gives 85, YELLOW. All deductions together total 110, which the
        // clamp holds at 0.
        var tier = score >= 95 ? "GREEN" : score >= 70 ? "YELLOW" : "RED";
        return new ProductDepthResult(tier, score, string.Join("; ", gaps.Distinct()));
    }
}
