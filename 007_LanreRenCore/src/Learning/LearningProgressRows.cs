/*
 * Plain mutable row types for the learning feature: topics, each user's progress on a topic,
 * feedback, search audits and screenshots. They have no behaviour beyond property defaults. A new
 * topic row starts as "core" scope, "Published" status, version 1 and payload "{}". Topic and
 * screenshot rows allow a null TenantId, while progress, feedback and audit rows always carry a
 * tenant.
 */
namespace LanreRen.Core.Learning;

public sealed class LearningTopicRow
{
    public Guid Id { get; set; }
    public Guid? TenantId { get; set; }
    public string TopicKey { get; set; } = string.Empty;
    public string ActivityScope { get; set; } = "core";
    public string NavItemId { get; set; } = string.Empty;
    public string Status { get; set; } = "Published";
    public int Version { get; set; } = 1;
    /// <summary>
    /// Defaults to an empty JSON object rather than an empty string, so a row that was never filled
    /// in still holds parseable JSON.
    /// </summary>
    public string PayloadJson { get; set; } = "{}";
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }
    public Guid? CreatedByUserId { get; set; }
    public Guid? UpdatedByUserId { get; set; }
}

public sealed class LearningUserProgressRow
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid UserId { get; set; }
    public string TopicKey { get; set; } = string.Empty;
    /// <summary>
    /// A fresh progress row reads as "Started" with LastStep 0, the int default.
    /// </summary>
    public string State { get; set; } = "Started";
    public int LastStep { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }
}

public sealed class LearningFeedbackRow
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    /// <summary>
    /// UserId is optional here, unlike on progress rows, so feedback may have no user attached.
    /// </summary>
    public Guid? UserId { get; set; }
    public string TopicKey { get; set; } = string.Empty;
    public bool Helpful { get; set; }
    public string? Comment { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
}

public sealed class LearningSearchAuditRow
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid? UserId { get; set; }
    public string QuestionPreview { get; set; } = string.Empty;
    public string Source { get; set; } = string.Empty;
    public string? TopicKey { get; set; }
    public string? NavItemId { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
}

public sealed class LearningScreenshotRow
{
    public Guid Id { get; set; }
    public Guid? TenantId { get; set; }
    public string TopicKey { get; set; } = string.Empty;
    /// <summary>
    /// Starts at 1, the same initial value as LearningTopicRow.Version.
    /// </summary>
    public int TopicVersion { get; set; } = 1;
    public string AnchorKey { get; set; } = string.Empty;
    public Guid? FileAttachmentId { get; set; }
    public string? CaptionJson { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
}
