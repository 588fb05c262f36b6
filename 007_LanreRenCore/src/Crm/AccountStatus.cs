namespace LanreRen.Core.Crm;

/// <summary>
/// The two party statuses PartyProfile.Normalize keeps.
/// </summary>
public static class AccountStatus
{
    public const string Active = "Active";
    public const string Inactive = "Inactive";
}
