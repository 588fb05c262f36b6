using System.Text.Json;

namespace LanreRen.Core.Learning;

/// <summary>
/// Converts catalogue topics into stored payloads and payloads to and from their JSON text.
/// </summary>
public static class LearningTopicPayload
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public static LearningTopicPayloadDto FromCatalogTopic(LearningTopicCatalog.Topic topic) =>
        new(
            topic.MenuId,
            topic.SearchAliases,
            topic.AnswerAr,
            topic.AnswerEn,
            topic.StepsAr,
            topic.StepsEn,
            topic.ErrorsAr,
            topic.ErrorsEn,
            topic.RelatedNavItemIds);

    /// <summary>Camel-case JSON, as the web API writes it.</summary>
    public static string Serialize(LearningTopicPayloadDto payload) =>
        JsonSerializer.Serialize(payload, Json);
}
