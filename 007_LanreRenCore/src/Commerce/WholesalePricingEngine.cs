/*
 * Chooses a wholesale unit price for a product from a list of price rules. Rules are filtered by
 * active flag, product, currency, unit, minimum quantity, effective window and customer scope. The
 * remaining rules are ranked by their kind's priority and then by the largest minimum quantity.
 * The top rule's price, or a caller's override price, is then checked against a minimum selling
 * price. The result is either a quote or a failure code such as "VALIDATION", "NOT_FOUND" or
 * "FORBIDDEN".
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Commerce;

public static class WholesalePricingEngine
{
    /// <summary>
    /// A lower number wins. Kinds not listed rank 80 through RankOf, which places them between
    /// QuantityBreak and Standard.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, int> Priority = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
    {
        ["CustomerSpecific"] = 10,
        ["Contract"] = 20,
        ["CustomerGroup"] = 30,
        ["Promotion"] = 40,
        ["Territory"] = 50,
        ["QuantityBreak"] = 60,
        ["Standard"] = 90
    };

    public static Result<WholesalePriceQuote> Resolve(
        IReadOnlyList<WholesalePriceRule> rules,
        Guid productId,
        Guid? partyId,
        string? customerGroup,
        string? territory,
        decimal quantity,
        string currency,
        string unit,
        DateTimeOffset asOf,
        decimal? overridePrice = null,
        bool canOverrideMinimum = false)
    {
        if (productId == Guid.Empty)
            return Result.Fail<WholesalePriceQuote>("VALIDATION", "Product is required.");
        if (quantity <= 0m)
            return Result.Fail<WholesalePriceQuote>("VALIDATION", "Quantity must be greater than zero.");

        // Blank currency and unit fall back to "SAR" and "PCS".
        var currencyNorm = string.IsNullOrWhiteSpace(currency) ? "SAR" : currency.Trim().ToUpperInvariant();
        var unitNorm = string.IsNullOrWhiteSpace(unit) ? "PCS" : unit.Trim().ToUpperInvariant();

        var candidates = rules
            .Where(r => r.Active)
            .Where(r => r.ProductId == productId)
            .Where(r => string.Equals(r.Currency, currencyNorm, StringComparison.OrdinalIgnoreCase))
            .Where(r => string.Equals(r.Unit, unitNorm, StringComparison.OrdinalIgnoreCase))
            .Where(r => r.MinQuantity <= quantity)
            .Where(r => r.EffectiveFrom is null || r.EffectiveFrom <= asOf)
            .Where(r => r.EffectiveTo is null || r.EffectiveTo >= asOf)
            .Where(r => MatchesScope(r, partyId, customerGroup, territory))
            .Select(r => new { Rule = r, Rank = RankOf(r.Kind) })
            .OrderBy(x => x.Rank)
            .ThenByDescending(x => x.Rule.MinQuantity)
            .ToList();

        if (candidates.Count == 0)
            return Result.Fail<WholesalePriceQuote>("NOT_FOUND", "No wholesale price rule matches the request.");

        var chosen = candidates[0];
        // The chosen rule's own minimum is used whenever it is set, even to 0. The first positive
        // minimum among the other ranked candidates is used only when the chosen rule's minimum is
        // null.
        var minimum = chosen.Rule.MinimumSellingPrice ?? candidates.Select(c => c.Rule.MinimumSellingPrice).FirstOrDefault(v => v is > 0m);
        // An override price replaces the rule price but is still held to the minimum.
        var price = overridePrice ?? chosen.Rule.UnitPrice;
        if (price < 0m)
            return Result.Fail<WholesalePriceQuote>("VALIDATION", "Price cannot be negative.");

        // Example: a minimum of 10 with a price of 9.99995 is not treated as below the minimum.
        var belowMinimum = minimum is > 0m && price + 0.0001m < minimum.Value;
        if (belowMinimum && !canOverrideMinimum)
            return Result.Fail<WholesalePriceQuote>("FORBIDDEN", $"Price {price:0.####} is below minimum selling price {minimum:0.####}.");

        // The price is rounded to 4 places, away from zero, only after the minimum check, which
        // uses the unrounded value.
        return Result.Ok(new WholesalePriceQuote(
            Math.Round(price, 4, MidpointRounding.AwayFromZero),
            chosen.Rule.Kind,
            chosen.Rank,
            minimum,
            belowMinimum));
    }

    public static int RankOf(string kind) => Priority.TryGetValue(kind, out var v) ? v : 80;

    private static bool MatchesScope(
        WholesalePriceRule rule,
        Guid? partyId,
        string? customerGroup,
        string? territory)
    {
        // CustomerSpecific and Contract rules need the caller's party to match the rule,
        // CustomerGroup rules need a non-blank matching group, and Territory rules need a
        // non-blank matching territory. Every other kind, including Promotion, QuantityBreak,
        // Standard and unknown kinds, applies to every customer.
        return string.Equals(rule.Kind, "CustomerSpecific", StringComparison.OrdinalIgnoreCase) || string.Equals(rule.Kind, "Contract", StringComparison.OrdinalIgnoreCase)
            ? partyId is not null && rule.PartyId == partyId
            : string.Equals(rule.Kind, "CustomerGroup", StringComparison.OrdinalIgnoreCase)
                ? !string.IsNullOrWhiteSpace(customerGroup) && string.Equals(rule.CustomerGroup, customerGroup, StringComparison.OrdinalIgnoreCase)
                : !string.Equals(rule.Kind, "Territory", StringComparison.OrdinalIgnoreCase) || (!string.IsNullOrWhiteSpace(territory) && string.Equals(rule.Territory, territory, StringComparison.OrdinalIgnoreCase));
    }
}
