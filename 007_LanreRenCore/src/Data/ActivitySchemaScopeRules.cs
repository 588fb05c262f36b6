/*
 * Decides whether the ERP schema is built in full or for one focused vertical activity. From that
 * scope it derives which per-code isolation entries and vertical packs apply, and how many tables
 * a complete database must have. A scope comes from Parse or from a catalog document, and the
 * other methods only read it.
 */
namespace LanreRen.Core.Data;

using LanreRen.Core.Activity;
using LanreRen.Core.Desktop;

/// <summary>
/// Full ERP schema vs. single-vertical-activity isolated database (QA / focused ERPCarGenex deploy).
/// </summary>
public static class ActivitySchemaScopeRules
{
    public const string ModeFull = "Full";
    public const string ModeSingleActivity = "SingleActivity";

    public const int MinSingleActivityTableCount = 100;

    public sealed record Scope(string Mode, string? FocusedActivityCode)
    {
        public static Scope Full { get; } = new(ModeFull, null);

        public bool IsSingleActivity =>
            string.Equals(Mode, ModeSingleActivity, StringComparison.OrdinalIgnoreCase)
            && !string.IsNullOrWhiteSpace(FocusedActivityCode);
    }

    /// <summary>
    /// Only a case-insensitive SingleActivity mode with a non-blank code gives a focused scope,
    /// with the code trimmed and lower-cased. For example, ("singleactivity", " CarGenex ") gives
    /// (SingleActivity, cargenex), while a blank code or any other mode gives Full.
    /// </summary>
    public static Scope Parse(string? mode, string? focusedActivityCode)
    {
        var focus = focusedActivityCode?.Trim();
        if (string.Equals(mode, ModeSingleActivity, StringComparison.OrdinalIgnoreCase)
            && !string.IsNullOrWhiteSpace(focus))
            return new Scope(ModeSingleActivity, focus.ToLowerInvariant());

        return Scope.Full;
    }

    public static IEnumerable<ActivityPerCodeIsolationRegistry.Entry> FilterEntries(
        IEnumerable<ActivityPerCodeIsolationRegistry.Entry> entries,
        Scope scope)
    {
        // A Full scope returns the same sequence unfiltered; otherwise the filter is lazy and
        // matches codes case-insensitively.
        if (!scope.IsSingleActivity)
            return entries;

        var focus = scope.FocusedActivityCode!.Trim();
        return entries.Where(e => string.Equals(e.Code, focus, StringComparison.OrdinalIgnoreCase));
    }

    public static bool IncludesVerticalPack(Scope scope, string activityCode) =>
        !scope.IsSingleActivity
        || string.Equals(scope.FocusedActivityCode, activityCode, StringComparison.OrdinalIgnoreCase);

    public static int MinCompleteTableCount(Scope scope) =>
        scope.IsSingleActivity ? MinSingleActivityTableCount : 640;

    public static Scope ScopeFromCatalogDocument(DesktopLocalCatalogDocument? doc)
    {
        if (doc is null || string.IsNullOrWhiteSpace(doc.ActivitySchemaScope))
            return Scope.Full;
        return Parse(doc.ActivitySchemaScope, doc.FocusedActivityCode);
    }
}
