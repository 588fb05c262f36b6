namespace LanreRen.Core.Activity;

/// <summary>
/// Pilot-manifest contract for switch + baseline.
/// NOT host process config: host reads <c>%ProgramData%\...\Deploy\Config\production-pilot.json</c>
/// or <c>Hosting:ProductionPilotOnly</c> — see ActivityProductionPilotEnforcement + host-config-contract.md.
/// </summary>
public static class ActivityProductionPilotSwitchPolicy
{
    /// <summary>Manifest key name only — not read from process env on host.</summary>
    public const string HostingKey = "Hosting:ProductionPilotOnly";

    /// <param name="productionPilotOnlyHostSetting">
    /// Resolved from pilot manifest file (preferred) or <c>Hosting:ProductionPilotOnly</c> — see
    /// host-config-contract.md / ActivityProductionPilotEnforcement.ResolveRestrictHost().
    /// </param>
    public static bool ShouldRestrict(bool productionPilotOnlyHostSetting) =>
        productionPilotOnlyHostSetting && ActivityProductAcceptanceRegistry.IsGlobalProductionPilotReady;

    /// <summary>
    /// Unrestricted mode allows any supported picker code. Restricted mode needs both pilot
    /// membership and a PASS status, so an explicit FAIL entry blocks even a globally approved
    /// code.
    /// </summary>
    public static bool IsSwitchAllowed(string? activityCode, bool restrict)
    {
        var trimmed = ActivityTaxonomy.Normalize(activityCode);
        if (trimmed.Length == 0)
            return false;
        var code = ActivityTaxonomy.Resolve(trimmed).Code;

        if (!restrict)
            return ActivityTaxonomy.IsSupportedPickerCode(code);

        return ActivityProductAcceptanceRegistry.IsProductionPilotActivity(code)
               && ActivityProductAcceptanceRegistry.IsPass(code);
    }

    /// <summary>
    /// Restricted filtering checks membership only, not PASS, so a listed code with an explicit
    /// FAIL can still show here while IsSwitchAllowed refuses it.
    /// </summary>
    public static IEnumerable<ActivityNode> FilterSwitchable(
        IEnumerable<ActivityNode> all,
        bool restrict)
    {
        var q = all;
        if (restrict)
        {
            var allow = new HashSet<string>(
                ActivityProductAcceptanceRegistry.ProductionPilotActivityCodes,
                StringComparer.OrdinalIgnoreCase);
            q = q.Where(n => allow.Contains(ActivityTaxonomy.Resolve(n.Code).Code));
        }

        // Resolving first and then de-duplicating on the canonical code leaves one tile per
        // target. Codes without a setup index sort last, then by Arabic name in the current
        // culture.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Aliases (e.g. glass-manufacturing) are host deep-link only ‚Äî never a Settings tile.
        return q
            .Where(n => !ActivityTaxonomy.IsAliasSourceCode(n.Code))
            .Select(n => ActivityTaxonomy.Resolve(n.Code))
            .Where(n => seen.Add(n.Code))
            .OrderBy(n => ActivitySetupDisplay.TryGetSetupIndex(n.Code, out var idx) ? idx.Sequence : 999_999)
            .ThenBy(n => n.NameAr, StringComparer.CurrentCulture);
    }

}
