/*
 * Measures how well learning topics cover the navigation screens available to an activity profile,
 * and audits those topics against the navigation registries. Analyze builds a case-insensitive set
 * of the topics' navigation ids, compares it with the profile's navigation items, and packs
 * counts, percentages and id lists into a CoverageReport. AuditContent walks the same topics and
 * returns flat "kind:detail" strings, then appends entitlement gaps from ActivityScreenCoverage.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Learning;

public static class LearningCoverageService
{
    public sealed record CoverageReport(
        int TotalNavScreens,
        int CoveredNavScreens,
        int CuratedTopics,
        int PublishedDbTopics,
        double ScreenCoveragePercent,
        double TopicQualityPercent,
        IReadOnlyList<string> UncoveredNavItems,
        IReadOnlyList<string> BrokenTopicNav);

    public static CoverageReport Analyze(ActivityProfile profile, IReadOnlyList<LearningTopicDocument> topics, int publishedDbCount)
    {
        var nav = NavigationRegistry.For(profile).ToList();
        // Matching ignores case, so a topic pointing at "Journals" covers the "journals" item, and
        // two topics on one screen count it once.
        var anyTopic = new HashSet<string>(topics.Select(t => t.NavItemId), StringComparer.OrdinalIgnoreCase);
        // Only the first 40 uncovered ids are listed; CoveredNavScreens is counted over the whole
        // list.
        var uncovered = nav.Where(i => !anyTopic.Contains(i.Id)).Select(i => i.Id).Take(40).ToList();
        var broken = topics.Where(t => LearningScreenRegistry.ResolveNav(profile, t.NavItemId) is null).Select(t => t.Id).ToList();
        var covered = nav.Count(i => anyTopic.Contains(i.Id));
        // An empty navigation list reports 100 instead of dividing by zero; otherwise 3 of 8
        // covered gives 37.5.
        var screenPct = nav.Count == 0 ? 100 : Math.Round(100.0 * covered / nav.Count, 1);
        // Share of topics whose Source is the curated catalog or the database; with no topics it
        // is 0.
        var qualityPct = topics.Count == 0 ? 0 : Math.Round(100.0 * topics.Count(t => t.Source is "topic-catalog" or "database") / topics.Count, 1);

        return new CoverageReport(
            nav.Count,
            covered,
            LearningTopicCatalog.All.Count,
            publishedDbCount,
            screenPct,
            qualityPct,
            uncovered,
            broken);
    }

    /// <summary>Content audit — lists where curated/DB topics drift from the registry.</summary>
    public static IReadOnlyList<string> AuditContent(ActivityProfile profile, IReadOnlyList<LearningTopicDocument> topics)
    {
        var errors = new List<string>();
        foreach (var topic in topics)
        {
            // The profile check runs only when the nav item exists in the registry, so a topic
            // gets at most one of these two errors.
            if (NavigationRegistry.Find(topic.NavItemId) is null)
                errors.Add($"orphan-topic:{topic.Id}→missing-nav");
            else if (LearningScreenRegistry.ResolveNav(profile, topic.NavItemId) is null)
                errors.Add($"unauthorized-topic:{topic.Id}→{topic.NavItemId}");
            // Related links are checked even for orphan topics.
            foreach (var rel in topic.RelatedNavItemIds)
                if (NavigationRegistry.Find(rel) is null)
                    errors.Add($"broken-link:{topic.Id}→{rel}");
        }

        var gaps = ActivityScreenCoverage.Analyze(profile);
        if (gaps.NavItemsMissingScreenEntitlement.Count > 0)
            errors.AddRange(gaps.NavItemsMissingScreenEntitlement.Take(10).Select(x => $"entitlement-gap:{x}"));

        return errors;
    }
}
