/*
 * Scores how close a question is to a candidate phrase by word-set overlap. Words are split on
 * whitespace and on Latin and Arabic commas, semicolons and periods, and words shorter than two
 * characters are ignored. The score is floor(Jaccard × 80) + 8 × shared words. For example,
 * "create sales invoice" against "sales invoice" shares 2 of 3 words: 53 + 16 = 69. Matching
 * requires at least 28 by default.
 */
namespace LanreRen.Core.Learning;

public static class LearningSemanticMatcher
{
    public static int Score(string question, string candidate)
    {
        var qTokens = Tokenize(question);
        var cTokens = Tokenize(candidate);
        if (qTokens.Count == 0 || cTokens.Count == 0)
            return 0;

        var overlap = qTokens.Intersect(cTokens, StringComparer.OrdinalIgnoreCase).Count();
        if (overlap == 0)
            return 0;

        var unionSize = qTokens.Union(cTokens, StringComparer.OrdinalIgnoreCase).Count();
        var jaccard = unionSize == 0 ? 0 : (double)overlap / unionSize;
        // One shared word out of four distinct words gives 20 + 8 = 28, which just meets the
        // default threshold.
        return (int)(jaccard * 80) + overlap * 8;
    }

    public static bool IsMatch(string question, string candidate, int minScore = 28) =>
        Score(question, candidate) >= minScore;

    private static HashSet<string> Tokenize(string text)
    {
        var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var part in text.Split(
                     new[] { ' ', '\t', '\n', '\r', ',', ';', '.', '،', '؛' },
                     StringSplitOptions.RemoveEmptyEntries))
        {
            var t = part.Trim().ToLowerInvariant();
            if (t.Length >= 2)
                set.Add(t);
        }

        return set;
    }
}
