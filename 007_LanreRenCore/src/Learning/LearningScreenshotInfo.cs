namespace LanreRen.Core.Learning;

/// <summary>One captured zone in a screenshot-mode topic — the anchor it was captured for plus
/// the FileAttachments id of its cropped PNG. Arabic caption first, English mirrored when
/// present.</summary>
public sealed record LearningScreenshotInfo(
    string AnchorKey,
    Guid FileAttachmentId,
    string CaptionAr,
    string? CaptionEn);
