namespace LanreRen.Core.Learning;

/// <summary>One entry in the "Did you mean…?" panel. A <c>null</c> <see cref="TopicId"/> means
/// "no safe match" — the AI engine should short-circuit per the rejection contract instead of
/// fabricating a walkthrough.</summary>
public sealed record LearningSuggestion(string Question, string? TopicId);
