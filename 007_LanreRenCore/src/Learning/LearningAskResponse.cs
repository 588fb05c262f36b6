namespace LanreRen.Core.Learning;

/// <summary>What the AI engine sees from <c>GET /api/learning/ask?q=...</c>. The shape encodes the
/// 3-layer ladder's output in one object the AI engine can either feed straight back as the chat
/// answer (Layer 0) or unpack further when a message-page walkthrough is needed (Layer 1).</summary>
public sealed record LearningAskResponse(
    string Answer,
    IReadOnlyList<string> Steps,
    IReadOnlyList<string> CommonErrors,
    IReadOnlyList<LearningNavTarget> RelatedScreens,
    LearningNavTarget? PrimaryNav,
    string Source,
    string? TopicId = null,
    /// <summary>Close-scoring but not chosen topics, formatted as short labels + one-click nav.
    /// The AI renders them as chips below the answer so the user can redirect without retyping.</summary>
    IReadOnlyList<LearningAskAlternative>? Alternatives = null,
    /// <summary>True when the match cleared the TopicId override / strong-exact floor — the AI
    /// uses this to trigger walkthrough capture ("when a previously unmatched question reaches
    /// Verified, capture a message-page").</summary>
    bool Verified = false,
    /// <summary>The recorded walkthrough backing the verified topic. Null when no walkthrough has
    /// been captured for this topic.</summary>
    LearningWalkthroughResponse? Walkthrough = null);

/// <summary>
/// Each alternative carries its own nav target, so a chip can redirect the user without a second
/// ask request. Title and Summary are the short label and line shown on the chip; the list may be
/// empty when no other topic scored close to the match.
/// </summary>
public sealed record LearningAskAlternative(string Title, string Summary, LearningNavTarget Nav);
