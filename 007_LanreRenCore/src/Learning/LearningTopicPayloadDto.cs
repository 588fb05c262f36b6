namespace LanreRen.Core.Learning;

/// <summary>
/// Editable body of a learning topic, stored as JSON in LearningTopicRow.PayloadJson; the key,
/// scope and screen of the topic live on the row itself. Ar and En lists pair by index.
/// </summary>
public sealed record LearningTopicPayloadDto(
    string MenuId,
    IReadOnlyList<string> SearchAliases,
    string AnswerAr,
    string AnswerEn,
    IReadOnlyList<string> StepsAr,
    IReadOnlyList<string> StepsEn,
    IReadOnlyList<string> ErrorsAr,
    IReadOnlyList<string> ErrorsEn,
    IReadOnlyList<string> RelatedNavItemIds);
