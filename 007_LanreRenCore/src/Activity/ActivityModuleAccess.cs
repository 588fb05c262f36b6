/*
 * Decides whether a profile may use a module. The API gate from ActivityModuleCatalog is checked
 * first, and the module's own IsEnabled flag then picks the diagnostic or denial kind. Both
 * denials return the same error code and user message, so callers can tell them apart only by
 * DenialKind and DiagnosticHint.
 */
namespace LanreRen.Core.Activity;

/// <summary>Outcome of evaluating whether a tenant may use a commercial module for the active activity.</summary>
public sealed record ActivityModuleAccessDecision(
    bool Allowed,
    ActivityModuleDenialKind DenialKind,
    string? ErrorCode,
    string? UserMessage,
    string? DiagnosticHint);

public static class ActivityModuleAccess
{
    public static ActivityModuleAccessDecision Evaluate(ActivityProfile profile, ActivityModuleDescriptor module)
    {
        // The API gate takes precedence, so a module whose flag is off is still allowed here, with
        // only a hint that menus or entitlements granted it.
        if (ActivityModuleCatalog.AllowsApiAccess(profile, module))
        {
            if (module.IsEnabled(profile))
                return Allowed();
            return new ActivityModuleAccessDecision(
                Allowed: true,
                DenialKind: ActivityModuleDenialKind.None,
                ErrorCode: null,
                UserMessage: null,
                DiagnosticHint: "API allowed via menu/entitlement fallback while vertical flag is false — align books or menus if unintended.");
        }

        // Reached when the flag is on but the API gate refused, which reports a mismatch rather
        // than a plain disablement.
        if (module.IsEnabled(profile))
        {
            return Deny(
                ActivityModuleDenialKind.MenuApiMismatch,
                errorCode: "MODULE_NOT_ENABLED",
                userMessage: "هذه الوحدة غير مفعّلة للنشاط الحالي. اختر نشاطًا يدعم نقطة البيع أو فعّل الوحدة للشركة والفرع.",
                diagnosticHint: "Profile vertical flag is on but API gate denied — check ActivityModuleCatalog.AllowsApiAccess fallbacks.");
        }

        // Neither the gate nor the flag permits the module; the hint names the activity code and
        // module id.
        return Deny(
            ActivityModuleDenialKind.ModuleNotEnabledForActivity,
            errorCode: "MODULE_NOT_ENABLED",
            userMessage: "هذه الوحدة غير مفعّلة للنشاط الحالي. اختر نشاطًا يدعم نقطة البيع أو فعّل الوحدة للشركة والفرع.",
            diagnosticHint: $"Operating activity '{profile.Code}' does not enable module '{module.ModuleId}'.");
    }

    /// <summary>
    /// An allow with no codes, messages or hints.
    /// </summary>
    private static ActivityModuleAccessDecision Allowed() =>
        new(true, ActivityModuleDenialKind.None, null, null, null);

    private static ActivityModuleAccessDecision Deny(
        ActivityModuleDenialKind kind,
        string errorCode,
        string userMessage,
        string diagnosticHint) =>
        new(false, kind, errorCode, userMessage, diagnosticHint);
}
