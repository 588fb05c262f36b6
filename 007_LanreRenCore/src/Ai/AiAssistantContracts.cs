/*
 * Request and result shapes for AI learning guidance: a question, locale, client context and
 * allowed navigation item ids in; a bilingual summary out.
 */
using LanreRen.Core.Learning;

namespace LanreRen.Core.Ai;

public sealed record LearningGuidanceRequest(
    string Question,
    string Locale,
    LearningClientContext Context,
    IReadOnlyList<string> AllowedNavItemIds);

public sealed class LearningGuidanceDraft
{
    public string NavItemId { get; init; }

    public string SummaryAr { get; init; } = string.Empty;

    public string SummaryEn { get; init; } = string.Empty;

    /// <summary>
    /// Tells whether the draft was checked; nothing in this file sets or reads it.
    /// </summary>
    public bool Verified { get; init; }
}
