/*
 * Builds the ordered list of official activity codes used for fleet delivery and slices it into
 * sessions of SessionSize. Codes are ordered by setup sequence and then by code, canonicalised and
 * deduplicated. Every property and method rebuilds that list on each call.
 * ValidateUniqueDocumentaryCycles checks a slice for activities that share one operational-spec
 * uniqueness key.
 */
namespace LanreRen.Core.Activity;

using LanreRen.Core.Bakery;

/// <summary>
/// Official activity order for mass fleet delivery (50 codes per session, same gold pattern).
/// </summary>
public static class GlobalFleetRolloutCatalog
{
    public const int SessionSize = 50;

    public static int OrderedOfficialCount => OrderedOfficialActivityCodes().Count;

    /// <summary>
    /// Rounds up, so a partial tail forms its own session: 120 codes give ceil(2.4) = 3.
    /// </summary>
    public static int SessionCount => OrderedOfficialCount == 0
        ? 0
        : (int)Math.Ceiling(OrderedOfficialCount / (double)SessionSize);

    public static IReadOnlyList<string> OrderedOfficialActivityCodes()
    {
        return ActivityTaxonomy.All()
            .OrderBy(n =>
            {
                // Codes without a setup index sort after every indexed one, then alphabetically
                // through ThenBy.
                return ActivitySetupDisplay.TryGetSetupIndex(n.Code, out var idx) ? idx.Sequence : 999_999;
            })
            .ThenBy(n => n.Code, StringComparer.OrdinalIgnoreCase)
            .Select(n => ActivityTaxonomy.Resolve(n.Code).Code)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    public static IReadOnlyList<string> CodesForSession(int sessionNumber)
    {
        if (sessionNumber < 1)
        {
            return Array.Empty<string>();
        }

        // Session 3 skips 100 codes and takes up to 50. A session past the end yields an empty
        // list.
        var skip = (sessionNumber - 1) * SessionSize;
        return OrderedOfficialActivityCodes()
            .Skip(skip)
            .Take(SessionSize)
            .ToList();
    }

    /// <summary>Session N plus all prior sessions are in the deliverable window through N.</summary>
    public static IReadOnlyList<string> CumulativeCodesThroughSession(int sessionNumber)
    {
        if (sessionNumber < 1)
        {
            return Array.Empty<string>();
        }

        // Session 2 takes the first 100 codes, which covers sessions 1 and 2.
        var take = sessionNumber * SessionSize;
        return OrderedOfficialActivityCodes().Take(take).ToList();
    }

    public static bool IsInSession(int sessionNumber, string? activityCode)
    {
        var code = ActivityTaxonomy.Normalize(activityCode);
        if (code.Length == 0)
        {
            return false;
        }

        // Canonicalised so that an alias matches the canonical entries in the session list.
        code = ActivityTaxonomy.Resolve(code).Code;
        return CodesForSession(sessionNumber).Any(c => string.Equals(c, code, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Reports duplicate uniqueness keys within a cohort (empty = portfolio valid for that slice).</summary>
    public static IReadOnlyList<string> ValidateUniqueDocumentaryCycles(IReadOnlyList<string> codes)
    {
        var seen = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var problems = new List<string>();
        foreach (var raw in codes)
        {
            var node = ActivityTaxonomy.Resolve(raw);
            var profile = ActivityCatalog.Resolve(node, null);
            var spec = ActivityOperationalSpecRegistry.For(node, profile);
            if (string.IsNullOrWhiteSpace(spec.UniquenessKey))
            {
                problems.Add($"{raw}: missing uniquenessKey");
                continue;
            }

            // The first code to use a key claims it, and later ones are reported with that first
            // raw code. A code with a missing key never claims one.
            if (seen.TryGetValue(spec.UniquenessKey, out var prior))
            {
                problems.Add($"{raw}: duplicate documentary cycle key '{spec.UniquenessKey}' (shared with {prior})");
                continue;
            }

            seen[spec.UniquenessKey] = raw;
        }

        return problems;
    }
}
