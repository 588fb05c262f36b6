/*
 * Positional records hold a learning topic's answer, steps and errors as paired Ar and En text,
 * with walkthrough steps that each name a navigation item and field key.
 */
using System.Collections.Generic;

namespace LanreRen.Core.Learning;

public sealed record LearningTopicDocument(
    string Id,
    string ActivityScope,
    string NavItemId,
    string[] SearchAliases,
    string AnswerAr,
    string AnswerEn,
    string[] StepsAr,
    string[] StepsEn,
    string[] ErrorsAr,
    string[] ErrorsEn,
    string[] RelatedNavItemIds,
    IReadOnlyList<LearningWalkthroughStep> Walkthrough,
    string Source);

/// <summary>
/// Records compare by value, but the array members of the topic record compare by reference, not
/// content.
/// </summary>
public sealed record LearningWalkthroughStep(
    int Order,
    string TitleAr,
    string TitleEn,
    string NavItemId,
    string FieldKey,
    string Action);
