/*
 * Positional records for walkthrough steps and for feedback, progress, topic and screenshot
 * writes; they hold values only and do no validation.
 */
namespace LanreRen.Core.Learning;

public sealed record LearningWalkthroughStepResponse(
    int Order,
    string Title,
    LearningNavTarget? Nav,
    string? FieldKey,
    string? Action);

public sealed record LearningFeedbackRequest(
    string TopicKey,
    bool Helpful,
    string? Comment);

public sealed record LearningProgressRequest(
    string TopicKey,
    int LastStep,
    string? State);

public sealed record LearningTopicWriteRequest(
    string TopicKey,
    string ActivityScope,
    string NavItemId,
    string Status,
    LearningTopicPayloadDto? Payload);

/// <summary>
/// Links a file attachment to an anchor in one version of a topic, with the caption kept as raw
/// JSON text.
/// </summary>
public sealed record LearningScreenshotWriteRequest(
    string TopicKey,
    string AnchorKey,
    int TopicVersion,
    Guid FileAttachmentId,
    string CaptionJson);
