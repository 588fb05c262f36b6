/*
 * Decides which activities are available from a set of installed codes, and builds such a set from
 * discovered plugins that ship a web bundle.
 */
namespace LanreRen.Core.Activity;

/// <summary>
/// Installed activity packages gate which activities are available.
/// </summary>
public static class ActivityPluginEntitlements
{
    public static bool IsCodeInstalled(IReadOnlySet<string> installed, string activityCode)
    {
        // A blank code or an empty set is never installed. Otherwise the resolved canonical code
        // is tried before the normalized raw code.
        if (string.IsNullOrWhiteSpace(activityCode) || installed.Count == 0)
        {
            return false;
        }

        var c = ActivityTaxonomy.Resolve(activityCode).Code;
        if (installed.Contains(c))
        {
            return true;
        }

        return installed.Contains(ActivityTaxonomy.Normalize(activityCode));
    }

    public static IReadOnlyList<ActivityNode> FilterPicker(IEnumerable<ActivityNode> nodes, IReadOnlySet<string> installed)
    {
        if (installed.Count == 0)
        {
            return Array.Empty<ActivityNode>();
        }

        return nodes.Where(n => installed.Contains(n.Code) || installed.Contains(ActivityTaxonomy.Normalize(n.Code))).ToList();
    }

    /// <summary>Activity manifests that ship a web bundle.</summary>
    public static HashSet<string> DiscoverIndependentCodes()
    {
        // The set is case-insensitive, so codes from several manifests that differ only in case
        // collapse to one entry.
        var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var m in ActivityPluginRuntime.Discover())
        {
            // Only plugins with web/module.js under their plugin root count.
            if (File.Exists(Path.Combine(m.PluginRoot, "web", "module.js")))
            {
                set.Add(m.Code);
            }
        }

        return set;
    }
}
