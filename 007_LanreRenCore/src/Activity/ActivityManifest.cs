/*
 * Builds a manifest for one activity profile. It gathers the profile's enabled module ids,
 * blueprint validation gaps, vertical kind, sidebar metrics and operational spec from the other
 * static helpers. Build computes each of these once and passes the same values into both the DTO
 * and BuildCompletenessMatrix, so the matrix rows agree with the manifest fields. The matrix
 * scores twenty fixed areas in a fixed order as Pass, Partial or Missing, using screen id
 * prefixes, counts and profile flags.
 */
using System.Linq;

namespace LanreRen.Core.Activity;

/// <summary>
/// VerticalKind carries the enum name as text, and ScreenCount is only the size of the profile's
/// screen list, not the list itself.
/// </summary>
public sealed record ActivityManifestDto(
    string ActivityId,
    string NameAr,
    string NameEn,
    string Category,
    string Kind,
    string Parent,
    string PlatformVersion,
    string VerticalKind,
    IReadOnlyList<string> Capabilities,
    IReadOnlyList<string> EnabledModuleIds,
    IReadOnlyList<string> Menus,
    IReadOnlyList<string> HomeMasterItems,
    int ScreenCount,
    IReadOnlyList<string> BlueprintGaps,
    string SidebarDriver,
    int SidebarItemCount,
    ActivityOperationalSpecSummaryDto OperationalSpec,
    IReadOnlyList<ActivityCompletenessRow> CompletenessMatrix);

/// <summary>Platform version for activity-native operating shells.</summary>
public static class ActivityManifest
{
    /// <summary>
    /// Copied into every manifest that Build returns.
    /// </summary>
    public const string PlatformVersion = "2026.09.19";

    public static ActivityManifestDto Build(ActivityProfile profile)
    {
        // Materialised once so that the Dependencies row and the DTO see the same module id list.
        var enabled = ActivityModuleCatalog.EnabledFor(profile)
            .Select(m => m.ModuleId)
            .ToArray();

        // An empty gap list is what lets the Validations and Tests rows pass, and BusinessRules
        // too when the vertical is not "None".
        var gaps = ActivityOperationalBlueprint.ValidateProfile(profile);
        // Kept in string form; the matrix compares it ordinally to "None", so the enum member's
        // exact name decides the Dependencies and BusinessRules outcomes.
        var driver = ActivityOperationalBlueprint.VerticalKind(profile).ToString();
        var sidebarDriver = ActivitySidebarMetrics.SidebarDriver(profile);
        var sidebarItems = ActivitySidebarMetrics.CountSidebarItems(profile);
        // The spec is looked up by profile code; only eight of its fields are copied into the
        // summary below.
        var opSpec = ActivityOperationalSpecRegistry.For(profile.Code);
        var opSpecSummary = new ActivityOperationalSpecSummaryDto(
            opSpec.PrimaryProcessAr,
            opSpec.PrimaryProcessEn,
            opSpec.PrimaryCycleScreenIds,
            opSpec.RequiredScreenIds,
            opSpec.DashboardKpis,
            opSpec.Reports,
            opSpec.SearchEntities,
            opSpec.UniquenessKey);

        var matrix = BuildCompletenessMatrix(profile, enabled, gaps, driver, sidebarItems, opSpec);

        return new ActivityManifestDto(
            profile.Code,
            profile.NameAr,
            profile.NameEn,
            profile.Category,
            profile.Kind,
            profile.Parent,
            PlatformVersion,
            driver,
            profile.Capabilities,
            enabled,
            profile.Menus,
            profile.HomeMasterItems,
            profile.Screens.Count,
            gaps,
            sidebarDriver,
            sidebarItems,
            opSpecSummary,
            matrix);
    }

    /// <summary>
    /// Workflows, Analytics, Printing and Audit pass partial: true, so they report Pass or Partial
    /// and never Missing, while Notifications and Integrations are fixed at Partial whatever the
    /// profile holds.
    /// </summary>
    private static IReadOnlyList<ActivityCompletenessRow> BuildCompletenessMatrix(
        ActivityProfile profile,
        IReadOnlyList<string> enabledModules,
        IReadOnlyList<string> blueprintGaps,
        string verticalKind,
        int sidebarItems,
        ActivityOperationalSpec opSpec)
    {
        // True when any id starts with any prefix, ignoring case; for example "rp-sales" matches
        // "RP-".
        bool HasPrefix(IEnumerable<string> ids, string[] prefixes) =>
            ids.Any(id => prefixes.Any(p => id.StartsWith(p, StringComparison.OrdinalIgnoreCase)));

        var screens = profile.Screens;
        // A vertical of "None" counts as having dependencies even with zero modules, and it turns
        // BusinessRules into Partial.
        var isVerticalNone = string.Equals(verticalKind, "None", StringComparison.Ordinal);
        // Counts screens whose id contains "-L" in any case; for example "SA-L", "PU-L/O" and
        // "INV-L" give 3, which passes Transactions, while 2 gives Missing with the note "Only 2
        // list/entry screens".
        var journeySteps = screens.Count(s => s.Contains("-L/O", StringComparison.OrdinalIgnoreCase) ||
                                              s.Contains("-L", StringComparison.OrdinalIgnoreCase));

        // Dependencies fails only for a vertical other than "None" with no enabled modules, and
        // that failure carries the note "Vertical without module gate". Validations lists at most
        // the first five gaps, joined by commas.
        return
        [
            new ActivityCompletenessRow("Manifest", true, "Pass", "ActivityManifest API + taxonomy"),
            new ActivityCompletenessRow("Dependencies", true,
                Status(enabledModules.Count > 0 || isVerticalNone),
                enabledModules.Count == 0 && !isVerticalNone ? "Vertical without module gate" : null),
            new ActivityCompletenessRow("Navigation", true,
                Status(profile.Menus.Count > 0 && sidebarItems > 0),
                sidebarItems == 0 ? "No sidebar items" : null),
            new ActivityCompletenessRow("Dashboard", true,
                Status(HasPrefix(screens, new[] { "DB-", "DASH", "HOME" })
                    || screens.Any(s => s.Contains("DASH", StringComparison.OrdinalIgnoreCase))),
                null),
            new ActivityCompletenessRow("Masters", true,
                Status(profile.HomeMasterItems.Count > 0),
                null),
            new ActivityCompletenessRow("Transactions", true,
                Status(journeySteps >= 3),
                journeySteps < 3 ? $"Only {journeySteps} list/entry screens" : null),
            new ActivityCompletenessRow("Workflows", false,
                Status(HasPrefix(screens, new[] { "WF-", "AD-WF" }) || profile.Features.Purchasing, true),
                "Core workflow screens optional per activity"),
            new ActivityCompletenessRow("BusinessRules", false,
                Status(!isVerticalNone && blueprintGaps.Count == 0, isVerticalNone),
                null),
            new ActivityCompletenessRow("Validations", true,
                Status(blueprintGaps.Count == 0),
                blueprintGaps.Count > 0 ? string.Join(", ", blueprintGaps.Take(5)) : null),
            new ActivityCompletenessRow("Documents", true,
                Status(HasPrefix(screens, new[] { "SA-INV", "PU-INV", "FI-JE" })),
                null),
            new ActivityCompletenessRow("Reports", true,
                Status(HasPrefix(screens, new[] { "RP-" })),
                null),
            new ActivityCompletenessRow("Analytics", false,
                Status(HasPrefix(screens, new[] { "AN-", "RP-AN" }), true),
                null),
            new ActivityCompletenessRow("KPIs", false,
                Status(opSpec.DashboardKpis.Count >= 5),
                $"{opSpec.DashboardKpis.Count} activity KPIs in operational spec"),
            new ActivityCompletenessRow("Permissions", true,
                Status(profile.Capabilities.Count > 0),
                null),
            new ActivityCompletenessRow("Notifications", false,
                "Partial",
                "Core notification engine — activity templates pending"),
            new ActivityCompletenessRow("Printing", false,
                Status(HasPrefix(screens, new[] { "RP-", "PR-" }), true),
                null),
            new ActivityCompletenessRow("Audit", false,
                Status(HasPrefix(screens, new[] { "AD-AUD", "AD-LOG" }), true),
                null),
            new ActivityCompletenessRow("Localization", true,
                Status(!string.IsNullOrWhiteSpace(profile.NameAr) && !string.IsNullOrWhiteSpace(profile.NameEn)),
                null),
            new ActivityCompletenessRow("Integrations", false,
                "Partial",
                "ZATCA / SFDA per go-live checklist"),
            new ActivityCompletenessRow("Tests", true,
                Status(blueprintGaps.Count == 0),
                "ActivityScreenCoverage + vertical smoke"),
        ];

        // Maps the check to Pass when ok; otherwise it gives Partial if partial is set and Missing
        // if not.
        static string Status(bool ok, bool partial = false)
        {
            if (ok) return "Pass";
            return partial ? "Partial" : "Missing";
        }
    }
}
