namespace LanreRen.Core.Inventory;

/// <summary>Valuation method discriminators. Strings keep JSON/DB
/// representation trivially portable.</summary>
public static class ValuationMethods
{
    public const string Average = "Average";
    public const string Fifo = "FIFO";
    public const string Standard = "Standard";

    /// <summary>
    /// Matching is exact and case-sensitive, so "fifo" is unknown.
    /// </summary>
    public static bool IsKnown(string method)
        => method is Average or Fifo or Standard;
}
