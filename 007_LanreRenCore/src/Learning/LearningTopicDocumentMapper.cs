namespace LanreRen.Core.Learning;

/// <summary>
/// Builds the searchable topic documents the learning services answer from.
/// </summary>
public static class LearningTopicDocumentMapper
{
    /// <summary>A catalogue topic as a document with Source "topic-catalog".</summary>
    public static LearningTopicDocument FromCatalogTopic(LearningTopicCatalog.Topic topic) =>
        new(
            topic.Id,
            topic.ActivityScope,
            topic.NavItemId,
            topic.SearchAliases,
            topic.AnswerAr,
            topic.AnswerEn,
            topic.StepsAr,
            topic.StepsEn,
            topic.ErrorsAr,
            topic.ErrorsEn,
            topic.RelatedNavItemIds,
            BuildWalkthroughFromSteps(topic.StepsAr, topic.StepsEn, topic.NavItemId),
            "topic-catalog");

    /// <summary>
    /// Public entry to the step-to-walkthrough conversion for documents built outside this class.
    /// </summary>
    public static IReadOnlyList<LearningWalkthroughStep> BuildWalkthroughFromStepsPublic(
        IReadOnlyList<string> stepsAr,
        IReadOnlyList<string> stepsEn,
        string navItemId) =>
        BuildWalkthroughFromSteps(stepsAr, stepsEn, navItemId);

    /// <summary>
    /// One walkthrough step per text step, numbered from 1, all on the topic's screen. The
    /// Arabic list sets the count; a missing English twin reuses the Arabic text.
    /// </summary>
    private static IReadOnlyList<LearningWalkthroughStep> BuildWalkthroughFromSteps(
        IReadOnlyList<string> stepsAr,
        IReadOnlyList<string> stepsEn,
        string navItemId)
    {
        var steps = new List<LearningWalkthroughStep>(stepsAr.Count);
        for (var i = 0; i < stepsAr.Count; i++)
        {
            var en = i < stepsEn.Count && !string.IsNullOrWhiteSpace(stepsEn[i]) ? stepsEn[i] : stepsAr[i];
            steps.Add(new LearningWalkthroughStep(i + 1, stepsAr[i], en, navItemId, string.Empty, string.Empty));
        }

        return steps;
    }
}
