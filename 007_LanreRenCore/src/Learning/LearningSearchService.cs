/*
 * Answers help questions by trying a fixed chain of sources in turn and returning the first hit: a
 * follow-up topic, the field catalog, the error catalog, topic aliases, and finally a navigation
 * search gated by the client's context. Topic and navigation answers pass through
 * LearningScreenRegistry, so screens the activity profile does not allow never come back as
 * targets. Suggestions and Walkthrough read the same topic pool, which the caller may pass in or
 * which comes from LearningTopicSources for the profile. English text is chosen whenever the
 * locale starts with "en"; every other locale gets Arabic.
 */
using LanreRen.Core.Activity;
using LanreRen.Core.Security;

namespace LanreRen.Core.Learning;

public static class LearningSearchService
{
    public static LearningAskResponse Ask(
        ActivityProfile profile,
        LearningAskRequest request,
        IReadOnlyList<LearningTopicDocument>? topics = null)
    {
        // A null locale becomes "ar-EG". Both "en" and "en-US" switch to English, while "ar-EG" or
        // "fr" stay Arabic.
        var locale = request.Locale ?? "ar-EG";
        var en = locale.StartsWith("en", StringComparison.OrdinalIgnoreCase);
        // An all-null context lets later steps read ctx properties without null checks.
        var ctx = request.Context ?? new LearningClientContext(null, null, null, null, null);

        // Synonyms are appended before the emptiness check, so a null or blank question still ends
        // as "" and returns the prompt message.
        var question = LearningSynonymExpander.Expand((request.Question ?? "").Trim());
        if (question.Length == 0)
            return Empty(en, "اكتب سؤالك في الحقل.", "Type your question.");

        if (!string.IsNullOrWhiteSpace(request.FollowUpTopicId))
        {
            // An unknown follow-up id is not an error; the question then goes through the normal
            // chain below.
            var followUp = (topics ?? LearningTopicSources.ForProfile(profile)).FirstOrDefault(t =>
                t.Id.Equals(request.FollowUpTopicId, StringComparison.OrdinalIgnoreCase));
            if (followUp is not null)
                return BuildTopicResponse(profile, followUp, en, question);
        }

        // Field questions come before the error catalog and topics. Their answer has no navigation
        // target, and its topic id takes the form "field:<key>".
        var field = TryFieldQuestion(question, locale);
        if (field is not null)
        {
            return new LearningAskResponse(
                $"{field.Label}: {field.Purpose}",
                new[] { field.Example, field.Notes },
                Array.Empty<string>(),
                Array.Empty<LearningNavTarget>(),
                null,
                "field-catalog",
                $"field:{field.FieldKey}",
                null,
                field.Verified);
        }

        var error = LearningErrorHelpCatalog.Match(question, locale);
        if (error is not null)
        {
            // A navigation target is attached only when the error entry names a screen and that
            // screen resolves for this profile; otherwise both the related list and the primary
            // target are empty.
            LearningNavTarget? errNav = null;
            if (!string.IsNullOrWhiteSpace(error.NavItemId))
                errNav = LearningScreenRegistry.ResolveNav(profile, error.NavItemId);

            return new LearningAskResponse(
                error.Why,
                new[] { error.FixHint },
                Array.Empty<string>(),
                errNav is null ? Array.Empty<LearningNavTarget>() : new[] { errNav },
                errNav,
                "error-catalog",
                error.TopicId,
                null,
                error.Verified);
        }

        var matched = MatchTopic(topics ?? LearningTopicSources.ForProfile(profile), question, ctx);
        if (matched is not null)
            return BuildTopicResponse(profile, matched, en, question);

        // Keeps at most five registry hits, then drops them all unless the best ScoreItem reaches
        // 12. Every ScoreItem bonus is at least 25, so one context or active-menu match is enough.
        // With no context and no active menu, the score is 0 and the question falls through to the
        // "none" answer.
        var hits = NavigationRegistry.Search(profile, question).Take(5).ToList();
        if (hits.Count > 0)
        {
            var contextKey = ctx.NavItemId ?? ctx.Desk;
            NavigationItem? contextItem = null;
            if (!string.IsNullOrWhiteSpace(contextKey))
                contextItem = NavigationRegistry.Find(contextKey);

            var contextScore = hits.Select(item => ScoreItem(item, contextItem, ctx)).DefaultIfEmpty(0).Max();
            if (contextScore < 12)
            {
                hits = new List<NavigationItem>();
            }
        }

        if (hits.Count == 0)
        {
            return new LearningAskResponse(
                en
                    ? "I could not find a verified screen for that question. Try rephrasing or open Help from the screen you are on."
                    : "لم أجد شاشة مؤكدة لهذا السؤال. أعد صياغة السؤال أو افتح المساعدة من الشاشة الحالية.",
                Array.Empty<string>(),
                Array.Empty<string>(),
                Array.Empty<LearningNavTarget>(),
                null,
                "none");
        }

        return BuildNavHitResponse(profile, hits, ctx, en);
    }

    /// <summary>
    /// A matched topic whose own screen fails ResolveNav is answered with "not available" instead
    /// of its content, even though it matched. Related screens that fail are dropped one by one
    /// instead.
    /// </summary>
    private static LearningAskResponse BuildTopicResponse(
        ActivityProfile profile,
        LearningTopicDocument topic,
        bool en,
        string query)
    {
        var nav = LearningScreenRegistry.ResolveNav(profile, topic.NavItemId);
        if (nav is null)
            return Empty(en, "الموضوع غير متاح لنشاطك الحالي.", "Topic not available for your activity.");

        var related = LearningScreenRegistry.Related(profile, topic.RelatedNavItemIds);
        return new LearningAskResponse(
            en ? topic.AnswerEn : topic.AnswerAr,
            en ? topic.StepsEn : topic.StepsAr,
            en ? topic.ErrorsEn : topic.ErrorsAr,
            related,
            nav,
            topic.Source,
            topic.Id,
            null,
            Verified: true,
            Walkthrough: topic.Walkthrough is { Count: > 0 }
                ? new LearningWalkthroughResponse(
                    topic.Id,
                    topic.Walkthrough.Select(w => new LearningWalkthroughStepResponse(
                        w.Order,
                        en ? w.TitleEn : w.TitleAr,
                        w.NavItemId is null ? null : LearningScreenRegistry.ResolveNav(profile, w.NavItemId),
                        w.FieldKey,
                        w.Action)).ToList())
                : null);
    }

    /// <summary>
    /// Ranks hits by ScoreItem, highest first. OrderByDescending is stable, so hits with the same
    /// score keep the registry's search order.
    /// </summary>
    private static LearningAskResponse BuildNavHitResponse(
        ActivityProfile profile,
        List<NavigationItem> navHits,
        LearningClientContext ctx,
        bool en)
    {
        var contextKey = ctx.NavItemId ?? ctx.Desk;
        NavigationItem? contextItem = null;
        if (!string.IsNullOrWhiteSpace(contextKey))
            contextItem = NavigationRegistry.Find(contextKey);

        var ranked = navHits
            .Select(item => new { Item = item, Score = ScoreItem(item, contextItem, ctx) })
            .OrderByDescending(x => x.Score)
            .Select(x => x.Item)
            .ToList();

        // Switches to the "multiple paths" answer when there are at least two hits and the top two
        // differ in id.
        if (ranked.Count > 1 && ranked[0].Id != ranked[1].Id)
        {
            // Up to three alternatives follow the primary hit. Each keeps its label even when its
            // target resolves to null.
            var alternatives = ranked.Skip(1).Take(3).Select(item =>
            {
                var t = LearningScreenRegistry.FromNavigationItem(profile, item);
                return new LearningAskAlternative(
                    en ? item.LabelEn : item.LabelAr,
                    en ? $"Open {item.LabelEn}" : $"افتح {item.LabelAr}",
                    t);
            }).ToList();

            var primaryTarget = LearningScreenRegistry.FromNavigationItem(profile, ranked[0]);
            return new LearningAskResponse(
                en
                    ? $"Multiple paths match. Primary: {ranked[0].LabelEn}."
                    : $"يوجد أكثر من مسار. الأنسب: {ranked[0].LabelAr}.",
                BuildNavSteps(en, primaryTarget),
                Array.Empty<string>(),
                ranked.Skip(1).Select(i => LearningScreenRegistry.FromNavigationItem(profile, i))
                    .Where(t => t is not null).Cast<LearningNavTarget>().ToList(),
                primaryTarget,
                "navigation-registry",
                $"nav:{ranked[0].Id}",
                alternatives,
                Verified: true);
        }

        var nav = LearningScreenRegistry.FromNavigationItem(profile, ranked[0])!;
        return new LearningAskResponse(
            en
                ? $"Use {ranked[0].LabelEn} for this task."
                : $"استخدم «{ranked[0].LabelAr}» لهذه المهمة.",
            BuildNavSteps(en, nav),
            Array.Empty<string>(),
            Array.Empty<LearningNavTarget>(),
            nav,
            "navigation-registry",
            $"nav:{ranked[0].Id}",
            Verified: true);
    }

    /// <summary>
    /// Fills up to six suggestions in two passes. The first pass takes only "topic-catalog" or
    /// "database" topics that match the context and resolve for the profile. The second pass runs
    /// only when the first found nothing: it scans the first 80 topics of any source, checks only
    /// NavItemId equality, and skips ResolveNav.
    /// </summary>
    public static IReadOnlyList<LearningSuggestion> Suggestions(
        ActivityProfile profile,
        LearningClientContext? context,
        string? locale,
        IReadOnlyList<LearningTopicDocument>? topics = null)
    {
        var en = (locale ?? "ar-EG").StartsWith("en", StringComparison.OrdinalIgnoreCase);
        // NavItemId is preferred over Desk. With neither set, no context filter applies.
        var contextKey = context?.NavItemId ?? context?.Desk;
        var pool = topics ?? LearningTopicSources.ForProfile(profile);
        var suggestions = new List<LearningSuggestion>();

        foreach (var topic in pool.Where(t => t.Source is "topic-catalog" or "database"))
        {
            // A topic passes when its NavItemId equals the context key or its Id contains it. For
            // example, context "sales" keeps a topic whose id is "sales-invoice-create".
            if (!string.IsNullOrWhiteSpace(contextKey) &&
                !topic.NavItemId.Equals(contextKey, StringComparison.OrdinalIgnoreCase) &&
                !topic.Id.Contains(contextKey, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            if (LearningScreenRegistry.ResolveNav(profile, topic.NavItemId) is null)
                continue;

            // The Arabic text uses the first search alias, or the topic id, followed by an Arabic
            // question mark. The English text uses the start of AnswerEn instead.
            var label = topic.SearchAliases.FirstOrDefault() ?? topic.Id;
            suggestions.Add(new LearningSuggestion(
                en ? TrimQuestion(topic.AnswerEn) : $"{label}؟",
                topic.Id));
            if (suggestions.Count >= 6) break;
        }

        if (suggestions.Count == 0)
        {
            foreach (var topic in pool.Take(80))
            {
                if (!string.IsNullOrWhiteSpace(contextKey) &&
                    !topic.NavItemId.Equals(contextKey, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                suggestions.Add(new LearningSuggestion(
                    en
                        ? $"How do I use {topic.AnswerEn.Split('.')[0]}?"
                        : $"كيف أستخدم {topic.AnswerAr.Split('.')[0]}؟",
                    topic.Id));
                if (suggestions.Count >= 6) break;
            }
        }

        return suggestions;
    }

    /// <summary>
    /// Gives null for an unknown topic and for a topic with no walkthrough steps. A null locale
    /// falls back to Arabic.
    /// </summary>
    public static LearningWalkthroughResponse? Walkthrough(
        ActivityProfile profile,
        string topicId,
        string locale,
        IReadOnlyList<LearningTopicDocument>? topics = null)
    {
        var topic = (topics ?? LearningTopicSources.ForProfile(profile))
            .FirstOrDefault(t => t.Id.Equals(topicId, StringComparison.OrdinalIgnoreCase));

        if (topic is null || topic.Walkthrough is null || topic.Walkthrough.Count == 0)
            return null;

        var en = (locale ?? "ar").StartsWith("en", StringComparison.OrdinalIgnoreCase);
        var steps = topic.Walkthrough.Select(w => new LearningWalkthroughStepResponse(
            w.Order,
            en ? w.TitleEn : w.TitleAr,
            w.NavItemId is null ? null : LearningScreenRegistry.ResolveNav(profile, w.NavItemId),
            w.FieldKey,
            w.Action)).ToList();

        return new LearningWalkthroughResponse(topic.Id, steps);
    }

    /// <summary>
    /// Scores every alias of every topic, or the topic id when it has no aliases, and keeps the
    /// highest-scoring topic. Ties go to the earlier topic because the comparison is strict.
    /// </summary>
    private static LearningTopicDocument? MatchTopic(
        IReadOnlyList<LearningTopicDocument> catalog,
        string question,
        LearningClientContext ctx)
    {
        var normalized = Normalize(question);
        if (normalized.Length == 0) return null;

        LearningTopicDocument? best = null;
        var bestScore = 0;

        foreach (var t in catalog)
        {
            foreach (var alias in t.SearchAliases.DefaultIfEmpty(t.Id))
            {
                var alt = Normalize(alias);
                if (alt.Length == 0) continue;

                // Containment works both ways, so the short question "invoice" matches the longer
                // alias "sales invoice".
                var aliasMatch = normalized.Contains(alt, StringComparison.Ordinal) ||
                                 alt.Contains(normalized, StringComparison.Ordinal);
                var semanticScore = LearningSemanticMatcher.Score(normalized, alt);
                if (!aliasMatch && semanticScore < 28)
                    continue;

                // A containment match scores the alias length, so longer aliases win. For "create
                // sales invoice" against alias "sales invoice", the score is 13, plus 50 for a
                // catalog source, giving 63.
                var score = aliasMatch ? alt.Length : semanticScore;
                if (!string.IsNullOrWhiteSpace(ctx.NavItemId) &&
                    t.NavItemId.Equals(ctx.NavItemId, StringComparison.OrdinalIgnoreCase))
                {
                    // The +200 bonus for the current screen outweighs any alias length or semantic
                    // score.
                    score += 200;
                }

                if (t.Source is "topic-catalog" or "database")
                    score += 50;

                if (score > bestScore)
                {
                    bestScore = score;
                    best = t;
                }
            }
        }

        return best;
    }

    /// <summary>
    /// Runs only when the question holds one of four keywords (Arabic or English for "field" and
    /// "meaning"). It returns the first catalog entry whose English or Arabic label appears in the
    /// question, so catalog order decides overlapping labels.
    /// </summary>
    private static LearningFieldHelpResponse? TryFieldQuestion(string question, string locale)
    {
        var q = question.Trim();
        if (!q.Contains("حقل", StringComparison.OrdinalIgnoreCase) &&
            !q.Contains("field", StringComparison.OrdinalIgnoreCase) &&
            !q.Contains("معنى", StringComparison.OrdinalIgnoreCase) &&
            !q.Contains("meaning", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        foreach (var (key, ar, en) in FieldPolicyRules.Catalog)
        {
            if (q.Contains(en, StringComparison.OrdinalIgnoreCase) ||
                q.Contains(ar, StringComparison.OrdinalIgnoreCase))
            {
                return LearningFieldHelpCatalog.Resolve(key, ar, locale);
            }
        }

        return null;
    }

    /// <summary>
    /// Adds 100 for the same id, 80 for the same screen and 40 for the same menu as the context
    /// item, plus 25 when the item's menu is the active menu. The most is 245. An item in the
    /// active menu but unrelated to the context item scores 25.
    /// </summary>
    private static int ScoreItem(NavigationItem item, NavigationItem? contextItem, LearningClientContext ctx)
    {
        var score = 0;
        if (contextItem is not null)
        {
            if (item.Id.Equals(contextItem.Id, StringComparison.OrdinalIgnoreCase)) score += 100;
            if (item.ScreenId.Equals(contextItem.ScreenId, StringComparison.OrdinalIgnoreCase)) score += 80;
            if (item.MenuId.Equals(contextItem.MenuId, StringComparison.OrdinalIgnoreCase)) score += 40;
        }

        if (!string.IsNullOrWhiteSpace(ctx.ActiveMenu) &&
            item.MenuId.Equals(ctx.ActiveMenu, StringComparison.OrdinalIgnoreCase))
        {
            score += 25;
        }

        return score;
    }

    /// <summary>
    /// The first step shows the raw MenuId, not a translated label.
    /// </summary>
    private static string[] BuildNavSteps(bool en, LearningNavTarget nav) =>
        en
            ? new[]
            {
                $"Open menu «{nav.MenuId}».",
                $"Choose «{nav.LabelEn}» ({nav.ScreenId}).",
                "Complete the form and save per your workflow."
            }
            : new[]
            {
                $"من القائمة «{nav.MenuId}».",
                $"اختر «{nav.LabelAr}» ({nav.ScreenId}).",
                "أكمل البيانات واحفظ حسب دورة الاعتماد."
            };

    /// <summary>
    /// Cuts the first sentence to 80 characters plus "…" with no question mark. Shorter sentences
    /// get "?" added, and an empty answer gives just "?".
    /// </summary>
    private static string TrimQuestion(string text)
    {
        var firstSentence = text.Split('.')[0];
        return firstSentence.Length > 80
            ? firstSentence[..80] + "…"
            : firstSentence + "?";
    }

    /// <summary>
    /// Lowercases the text and strips punctuation, including both question marks. It then runs a
    /// single pass of double-space replacement, so a run of three spaces ends as two.
    /// </summary>
    private static string Normalize(string value) =>
        new string(value.Trim().ToLowerInvariant().Where(ch => !char.IsPunctuation(ch) || ch is '?' or '؟').ToArray())
            .Replace("؟", "", StringComparison.Ordinal)
            .Replace("?", "", StringComparison.Ordinal)
            .Replace("  ", " ", StringComparison.Ordinal);

    /// <summary>
    /// The reply carries a message and nothing else: no steps, no targets and source "none".
    /// </summary>
    private static LearningAskResponse Empty(bool en, string ar, string enMsg) =>
        new(
            en ? enMsg : ar,
            Array.Empty<string>(),
            Array.Empty<string>(),
            Array.Empty<LearningNavTarget>(),
            null,
            "none");
}
