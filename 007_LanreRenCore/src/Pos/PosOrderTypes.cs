namespace LanreRen.Core.Pos;

/// <summary>
/// Canonical hospitality POS order types — constants only.
/// </summary>
public static class PosOrderTypes
{
    /// <summary>
    /// These values are compared as exact strings. Changing the text breaks stored orders.
    /// </summary>
    public const string DineIn = "DineIn";
    public const string Takeaway = "Takeaway";
    public const string Delivery = "Delivery";
    public const string Quick = "Quick";
}
