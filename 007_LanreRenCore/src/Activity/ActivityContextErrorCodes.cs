namespace LanreRen.Core.Activity;

/// <summary>Machine-stable codes when active activity context blocks a module or route.</summary>
public static class ActivityContextErrorCodes
{
    /// <summary>
    /// These strings are returned to clients as-is; renaming one breaks any caller that matches on
    /// it.
    /// </summary>
    public const string ActivityNotFound = "ACTIVITY_NOT_FOUND";
    public const string ActivityNotEnabled = "ACTIVITY_NOT_ENABLED";
    public const string ActivityNotAssignedToCompany = "ACTIVITY_NOT_ASSIGNED_TO_COMPANY";
    public const string ActivityNotAssignedToBranch = "ACTIVITY_NOT_ASSIGNED_TO_BRANCH";

    /// <summary>
    /// Module codes describe a failed module gate, separate from the activity lookup and assignment
    /// codes above.
    /// </summary>
    public const string ModuleNotRegistered = "MODULE_NOT_REGISTERED";
    public const string ModuleNotEnabled = "MODULE_NOT_ENABLED";
    public const string ModuleDependencyMissing = "MODULE_DEPENDENCY_MISSING";

    public const string UserNotAuthorized = "USER_NOT_AUTHORIZED";

    /// <summary>Tenant company UUID not found — install/seed mismatch, not a security denial.</summary>
    public const string InvalidCompany = "INVALID_COMPANY";
    /// <summary>Branch referenced on request does not exist for this tenant.</summary>
    public const string InvalidBranch = "INVALID_BRANCH";
    /// <summary>Resolved operating code is not a known ERP activity.</summary>
    public const string InvalidContext = "INVALID_CONTEXT";
    /// <summary>User is logged in but cached context is not usable — refresh token and reload.</summary>
    public const string StaleContext = "STALE_CONTEXT";
    /// <summary>Document tagged with a different operating activity than the requested context.</summary>
    public const string ActivityScopeMismatch = "ACTIVITY_SCOPE_MISMATCH";
}

/// <summary>Module class for grouping in Activity Studio.</summary>
public enum ActivityModuleKind
{
    Core,
    Vertical
}

/// <summary>
/// None means access is allowed; every other member names why a module was refused.
/// </summary>
public enum ActivityModuleDenialKind
{
    None,
    UnknownModule,
    ModuleNotEnabledForActivity,
    /// <summary>
    /// Covers a menu being shown while the matching API gate still refuses it.
    /// </summary>
    MenuApiMismatch
}
