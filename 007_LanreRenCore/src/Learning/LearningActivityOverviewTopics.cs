/*
 * Builds one overview help topic for an activity profile and adds it to a caller-supplied topic
 * map keyed by id. It reads the profile's navigation entries, picks a starting entry, and composes
 * Arabic and English aliases, steps and summaries into a LearningTopicDocument. The document is
 * stored under an id derived from the profile code, and an existing entry with that id is left
 * untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanreRen.Core.Activity;

namespace LanreRen.Core.Learning;

/// <summary>
/// Adds a short "this activity" help topic from the server-side navigation registry.
/// </summary>
public static class LearningActivityOverviewTopics
{
    public static void Merge(ActivityProfile profile, IDictionary<string, LearningTopicDocument> map)
    {
        var nav = NavigationRegistry.For(profile).ToList();
        // A profile with no navigation entries gets no topic, since the steps need a starting
        // screen.
        if (nav.Count == 0) return;

        // Prefers an entry whose MenuId is "home" in any casing. Otherwise it takes the first
        // entry in registry order, which exists because the list is non-empty.
        var first = nav.FirstOrDefault(n => n.MenuId.Equals("home", StringComparison.OrdinalIgnoreCase)) ?? nav[0];
        var id = $"activity:{profile.Code}:overview";
        // An existing topic with this id wins, so repeated merges never overwrite it.
        if (map.ContainsKey(id)) return;

        var searchAliases = new[]
        {
            profile.NameAr,
            profile.NameEn,
            profile.Code,
            $"نشاط {profile.NameAr}",
            profile.NameEn + " activity",
            "erp activity",
            "النشاط"
        };
        var stepsAr = new[]
        {
            $"نشاطك الحالي: {profile.NameAr} ({profile.Code}).",
            $"ابدأ من «{first.LabelAr}» في قائمة {first.MenuId}.",
            "استخدم المساعد ? على أي شاشة لخطوات مفصّلة."
        };
        var stepsEn = new[]
        {
            $"Current activity: {profile.NameEn} ({profile.Code}).",
            $"Start from «{first.LabelEn}» under {first.MenuId}.",
            "Use ? help on any screen for step-by-step guidance."
        };

        // The related list holds at most the first six navigation ids. The walkthrough is built
        // from the same step arrays and starting entry.
        map[id] = new LearningTopicDocument(
            id,
            profile.Code,
            first.Id,
            searchAliases,
            $"دليل سريع لنشاط «{profile.NameAr}» — الشاشات المتاحة مرتبطة بصلاحيات نشاطك.",
            $"Quick guide for «{profile.NameEn}» — screens match your activity entitlements.",
            stepsAr,
            stepsEn,
            Array.Empty<string>(),
            Array.Empty<string>(),
            nav.Take(6).Select(n => n.Id).ToArray(),
            LearningTopicDocumentMapper.BuildWalkthroughFromStepsPublic(stepsAr, stepsEn, first.Id),
            "activity-overview");
    }
}
