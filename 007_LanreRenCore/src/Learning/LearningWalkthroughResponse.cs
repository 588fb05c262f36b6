namespace LanreRen.Core.Learning;

/// <summary>Recorded HID walkthrough for a topic, returned by the ask endpoint. The AI must NOT
/// relay the message-page full of mouse moves and key strokes — it offers a single button that
/// opens the page with the player; same anti-cloning rule as narration steps.</summary>
public sealed record LearningWalkthroughResponse(
    /// <summary>Topic the walkthrough teaches — the page re-resolves its own steps from this, so
    /// the play URL only needs to carry the id.</summary>
    string TopicId,
    IReadOnlyList<LearningWalkthroughStepResponse> Steps,
    /// <summary>FileAttachments id of the recorded screen video. <c>null</c> until a capture run
    /// has finished converting — steps still play on the synthetic cursor meanwhile.</summary>
    Guid? VideoAttachmentId = null,
    /// <summary>Captured PNG frames for screenshot-mode steps, keyed by anchor — empty until a
    /// capture run has finished collecting them for this topic.</summary>
    IReadOnlyList<LearningScreenshotInfo>? Screenshots = null);
