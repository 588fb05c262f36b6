using LanreRen.Core.Activity;

namespace LanreRen.Core.Learning;

/// <summary>
/// The topics an activity may see: the core and activity catalogue lessons plus the activity
/// overview built from its navigation.
/// </summary>
public static class LearningTopicSources
{
    /// <summary>
    /// Catalogue order first, then the overview topic; a catalogue topic keeps its id when the
    /// overview would reuse it.
    /// </summary>
    public static IReadOnlyList<LearningTopicDocument> ForProfile(ActivityProfile profile)
    {
        var map = new Dictionary<string, LearningTopicDocument>(StringComparer.OrdinalIgnoreCase);
        var order = new List<string>();
        foreach (var topic in LearningTopicCatalog.ForActivity(profile.Code))
        {
            if (map.TryAdd(topic.Id, LearningTopicDocumentMapper.FromCatalogTopic(topic)))
                order.Add(topic.Id);
        }

        LearningActivityOverviewTopics.Merge(profile, map);
        order.AddRange(map.Keys.Where(k => !order.Contains(k, StringComparer.OrdinalIgnoreCase)));
        return order.Select(k => map[k]).ToArray();
    }
}
