namespace LanreRen.Core.Hospitality;

/// <summary>
/// Rate plan → room type → arrival date resolution. Deterministic, pure — no I/O, no clock.
/// Inputs are already tenant-scoped and fetched by the caller.
///
/// Resolution order for nightly amount:
/// 1. <c>ratePlanId</c> when the operator explicitly chose one.
/// 2. Else the company default plan when Active.
/// 3. Else <see cref="HotelRoomType.DefaultRate"/>.
/// </summary>
public static class HotelRates
{
    /// <summary>
    /// One resolved amount per night; Source is "rate_plan" or "room_type_default".
    /// </summary>
    public sealed record NightlyRate(DateOnly Date, decimal Amount, string Source);

    public sealed record StayQuote(
        Guid RoomTypeId,
        Guid? RatePlanId,
        DateOnly Arrival,
        DateOnly Departure,
        int Nights,
        decimal NightlyAverage,
        decimal TotalBeforeTax,
        string CurrencyCode,
        IReadOnlyList<NightlyRate> NightsBreakdown);

    /// <summary>
    /// Resolve the nightly amount for a single night of a stay.
    /// <para>
    /// <paramref name="ratePlanId"/> — rate plan that governs the stay. <c>null</c> falls back to
    /// the company default plan. Pass <see cref="Guid.Empty"/> to explicitly force RoomType.DefaultRate.
    /// </para>
    /// </summary>
    public static decimal ResolveNightlyAmount(
        HotelRoomType roomType,
        Guid? ratePlanId,
        IReadOnlyList<HotelRatePlan> plans,
        IReadOnlyList<HotelRatePlanPrice> prices,
        DateOnly nightDate)
    {
        HotelRatePlan? plan = null;
        // Guid.Empty matches no plan id, so it reaches the room default without trying the company
        // default plan.
        if (ratePlanId is { } pid)
            plan = plans.FirstOrDefault(p => p.Id == pid);
        else
            plan = plans.FirstOrDefault(p => p.IsDefault && p.Status.Equals("Active", StringComparison.OrdinalIgnoreCase));

        if (plan is not null)
        {
            // The first price row matching both plan and room type wins; duplicates beyond it are
            // ignored.
            var line = prices.FirstOrDefault(p => p.RatePlanId == plan.Id && p.RoomTypeId == roomType.Id);
            // A missing or zero/negative plan price falls through to the room default rather than
            // quoting a free night.
            if (line is not null && line.NightlyRate > 0m)
                return line.NightlyRate;
        }

        // Negative default rates are clamped to zero, so a night is never priced below zero.
        return roomType.DefaultRate > 0m ? roomType.DefaultRate : 0m;
    }

    private static bool UsesPlanPrice(
        HotelRoomType roomType,
        Guid? ratePlanId,
        IReadOnlyList<HotelRatePlan> plans,
        IReadOnlyList<HotelRatePlanPrice> prices)
    {
        var plan = ratePlanId is { } pid
            ? plans.FirstOrDefault(p => p.Id == pid)
            : plans.FirstOrDefault(p => p.IsDefault && p.Status.Equals("Active", StringComparison.OrdinalIgnoreCase));
        if (plan is null)
            return false;
        var line = prices.FirstOrDefault(p => p.RatePlanId == plan.Id && p.RoomTypeId == roomType.Id);
        return line is not null && line.NightlyRate > 0m;
    }

    public static StayQuote QuoteStay(
        HotelRoomType roomType,
        Guid? ratePlanId,
        IReadOnlyList<HotelRatePlan> plans,
        IReadOnlyList<HotelRatePlanPrice> prices,
        DateOnly arrival,
        DateOnly departure,
        string currencyCode)
    {
        // A same-day or reversed range still quotes one night, so the quote is never empty.
        var nights = HotelOps.StayNights(arrival, departure);
        if (nights <= 0)
            nights = 1;

        var breakdown = new List<NightlyRate>();
        var subtotal = 0m;
        for (var i = 0; i < nights; i++)
        {
            var night = arrival.AddDays(i);
            var amount = ResolveNightlyAmount(roomType, ratePlanId, plans, prices, night);
            // Source follows the same plan and price selection used in resolution.
            var source = UsesPlanPrice(roomType, ratePlanId, plans, prices)
                ? "rate_plan"
                : "room_type_default";
            breakdown.Add(new NightlyRate(night, amount, source));
            subtotal += amount;
        }

        // Example: 100 + 100 + 100.01 over 3 nights gives 100.0033, shown as 100.00; the total
        // keeps full precision.
        var avg = nights == 0 ? 0m : Math.Round(subtotal / nights, 2, MidpointRounding.AwayFromZero);
        return new StayQuote(
            roomType.Id,
            ratePlanId ?? plans.FirstOrDefault(p => p.IsDefault && p.Status.Equals("Active", StringComparison.OrdinalIgnoreCase))?.Id,
            arrival,
            departure,
            nights,
            avg,
            subtotal,
            currencyCode,
            breakdown);
    }
}
