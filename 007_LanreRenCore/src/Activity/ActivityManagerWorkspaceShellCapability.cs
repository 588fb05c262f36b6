namespace LanreRen.Core.Activity;

/// <summary>
/// Adds the manager workspace menu token <c>role_manager</c> to a menu list when it is not already present
/// (case-insensitive).
/// </summary>
public static class ActivityManagerWorkspaceShellCapability
{
    public const string ManagerMenuId = "role_manager";

    /// <summary>
    /// The list must be mutable, because Add is called when the token is missing.
    /// </summary>
    public static void Apply(IList<string> menus)
    {
        // The case-insensitive check keeps a single entry, so an existing "ROLE_MANAGER" means
        // nothing is added.
        if (!menus.Contains(ManagerMenuId, StringComparer.OrdinalIgnoreCase))
        {
            menus.Add(ManagerMenuId);
        }
    }
}
