/*
 * Suggests a screen from the navigation catalog when a learning question has no verified answer.
 * TryDraft expands the question and searches the profile's catalog. It keeps at most five hits
 * that are in the allowed set, ranks them by how well they match the client's current item and
 * menu, and drafts bilingual summaries for the best one. TryAugmentAsk allows every catalog item
 * of the profile, then turns that draft into an ask response with localized steps.
 */
using LanreRen.Core.Activity;
using LanreRen.Core.Ai;

namespace LanreRen.Core.Learning;

/// <summary>Grounded operational fallbacks when public/RAG retrieval is empty but catalog matches exist.</summary>
public static class LearningOperationalAssistant
{
    public static LearningGuidanceDraft? TryDraft(ActivityProfile profile, LearningGuidanceRequest request)
    {
        // A null question becomes empty, so the method returns null without searching.
        var query = LearningSynonymExpander.Expand((request.Question ?? "").Trim());
        if (query.Length == 0)
            return null;

        // An empty allow-list means no filtering, and matching ignores case.
        var allowed = new HashSet<string>(request.AllowedNavItemIds ?? [], StringComparer.OrdinalIgnoreCase);
        var hits = NavigationRegistry.Search(profile, query)
            .Where(i => allowed.Count == 0 || allowed.Contains(i.Id))
            .Take(5)
            .ToList();

        if (hits.Count == 0)
            return null;

        var ctx = request.Context;
        NavigationItem? contextItem = null;
        if (!string.IsNullOrWhiteSpace(ctx?.NavItemId))
            contextItem = NavigationRegistry.Find(ctx.NavItemId);

        var scored = hits
            .Select(item => new { item, score = ScoreNav(item, contextItem, ctx) })
            .OrderByDescending(x => x.score)
            .ToList();

        // scored[0] always exists because hits is non-empty. Scores are sums of 100, 80, 40 and
        // 25, so this rejects only hits with no context match. An item in the active menu alone
        // scores 25 and passes, while a request with no context scores 0 and returns null.
        if (scored[0].score < 12)
            return null;

        var best = scored[0].item;
        var summaryAr = $"جرّب شاشة «{best.LabelAr}» ({best.ScreenId}) — مسار مقترح من دليل التنقل المعتمد.";
        var summaryEn = $"Try «{best.LabelEn}» ({best.ScreenId}) — suggested from the verified navigation catalog.";

        return new LearningGuidanceDraft
        {
            SummaryAr = summaryAr,
            SummaryEn = summaryEn,
            NavItemId = best.Id,
            Verified = true
        };
    }

    public static LearningAskResponse? TryAugmentAsk(ActivityProfile profile, LearningAskRequest request, LearningAskResponse baseline)
    {
        // Runs only when the baseline is unverified and its source is "none", so an answer from
        // another source is never replaced.
        if (baseline.Verified || !string.Equals(baseline.Source, "none", StringComparison.OrdinalIgnoreCase))
            return null;

        var allowed = NavigationRegistry.For(profile).Select(n => n.Id).ToList();
        var draft = TryDraft(profile, new LearningGuidanceRequest(request.Question, request.Locale, request.Context, allowed));
        if (draft is null || string.IsNullOrWhiteSpace(draft.NavItemId))
            return null;

        var nav = LearningScreenRegistry.ResolveNav(profile, draft.NavItemId);
        if (nav is null)
            return null;

        // A null locale falls back to Arabic, and "en-GB" or "EN" picks English.
        var isEn = (request.Locale ?? "ar").StartsWith("en", StringComparison.OrdinalIgnoreCase);
        return new LearningAskResponse(
            isEn ? draft.SummaryEn : draft.SummaryAr,
            isEn
                ? ["Open menu «" + nav.MenuId + "».", "Choose «" + nav.LabelEn + "».", "Complete required fields and save."]
                : ["من القائمة «" + nav.MenuId + "».", "افتح «" + nav.LabelAr + "».", "أكمل الحقول المطلوبة واحفظ."],
            [],
            [],
            nav,
            "operational-assistant",
            "nav:" + nav.NavItemId,
            Alternatives: null,
            Verified: draft.Verified,
            Walkthrough: null);
    }

    /// <summary>
    /// Adds up every match, so an item sharing id, screen and menu with the context item scores
    /// 220, plus 25 when its menu is also the active one.
    /// </summary>
    private static int ScoreNav(NavigationItem item, NavigationItem? contextItem, LearningClientContext? ctx)
    {
        var score = 0;
        if (contextItem is not null)
        {
            if (item.Id.Equals(contextItem.Id, StringComparison.OrdinalIgnoreCase)) score += 100;
            if (item.ScreenId.Equals(contextItem.ScreenId, StringComparison.OrdinalIgnoreCase)) score += 80;
            if (item.MenuId.Equals(contextItem.MenuId, StringComparison.OrdinalIgnoreCase)) score += 40;
        }

        if (!string.IsNullOrWhiteSpace(ctx?.ActiveMenu) &&
            item.MenuId.Equals(ctx.ActiveMenu, StringComparison.OrdinalIgnoreCase))
            score += 25;

        return score;
    }
}
