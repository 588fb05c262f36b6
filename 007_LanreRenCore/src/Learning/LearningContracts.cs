/*
 * Immutable records that carry learning-help data: field-help answers, catalog list rows, the
 * client's screen context, navigation targets and ask requests.
 */
namespace LanreRen.Core.Learning;

public sealed record LearningFieldHelpResponse(
    string FieldKey,
    string Label,
    string Purpose,
    string Example,
    string Notes,
    bool Verified);

public sealed record LearningFieldListItem(
    string DocType,
    string Field,
    string Label,
    string Purpose,
    string Example,
    bool Verified);

public sealed record LearningClientContext(
    string? NavItemId,
    string? ActiveMenu,
    string? ScreenKind,
    string? Area,
    string? Desk);

public sealed record LearningNavTarget(
    string NavItemId,
    string MenuId,
    string ScreenId,
    string LabelAr,
    string LabelEn);

/// <summary>
/// FollowUpTopicId defaults to null, so a first question can omit it. Context itself is required,
/// though each of its members may be null.
/// </summary>
public sealed record LearningAskRequest(
    string Question,
    string Locale,
    LearningClientContext Context,
    string? FollowUpTopicId = null);
