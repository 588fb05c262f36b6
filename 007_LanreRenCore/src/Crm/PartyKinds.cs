namespace LanreRen.Core.Crm;

/// <summary>
/// The two party kinds PartyProfile.Normalize keeps.
/// </summary>
public static class PartyKinds
{
    public const string Individual = "Individual";
    public const string Organization = "Organization";
}
