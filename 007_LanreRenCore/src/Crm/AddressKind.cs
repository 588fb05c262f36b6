namespace LanreRen.Core.Crm;

/// <summary>
/// Party address kinds; PartyDirectory.NormalizeAddress turns any other value into Billing.
/// </summary>
public static class AddressKind
{
    public const string Billing = "Billing";
    public const string Shipping = "Shipping";
    public const string Other = "Other";
}
