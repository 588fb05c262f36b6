/*
 * Checks a quote's ValidUntil before conversion by comparing UTC calendar dates, so a quote stays
 * convertible for the whole UTC day it expires; a quote with no ValidUntil never expires.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Commercial;

public static class QuoteValidity
{
    /// <summary>Block quotation → sales order when validity window has ended.</summary>
    public static Result EnsureActiveForConversion(CommercialQuote quote, DateTimeOffset nowUtc)
    {
        if (quote.ValidUntil is null)
            return Result.Ok();

        if (nowUtc.UtcDateTime.Date > quote.ValidUntil.Value.UtcDateTime.Date)
        {
            return Result.Fail(
                "VALIDATION",
                "Quotation validity has expired (ValidUntil).");
        }

        return Result.Ok();
    }
}
