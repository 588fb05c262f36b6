namespace LanreRen.Core.Commercial;

/// <summary>
/// Direction of a commercial document.
/// </summary>
public static class CommercialDirection
{
    public const string Sales = "Sales";
}
