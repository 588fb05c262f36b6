/*
 * Turns POS orders and an optional open shift into dashboard data for one store. BuildKpis sums
 * paid sales for the current day and month and derives basket, throughput and refund figures.
 * ActionQueue lists follow-up rows for the shift, today's unfinished sales and today's refunds.
 * Both take today as the date part of nowUtc, and AgeLabel turns each row's elapsed time into a
 * short age text.
 */
using LanreRen.Core.Pos;

namespace LanreRen.Core.Commerce;

public static class RetailStoreDashboard
{
    public static RetailStoreDashboardKpis BuildKpis(IReadOnlyList<PosOrder> orders, DateTimeOffset nowUtc)
    {
        var day = nowUtc.Date;
        var monthStart = new DateTime(day.Year, day.Month, 1, 0, 0, 0, DateTimeKind.Utc);
        var paid = orders.Where(o => o.State == "Paid").ToList();
        var today = paid.Where(o => o.CreatedAt.Date == day).ToList();
        // The month set has no upper bound, so it includes today's sales and any order stamped
        // later.
        var todayMonth = paid.Where(o => o.CreatedAt >= monthStart).ToList();
        // Refunds are counted over all orders, not the paid set, because an order in state
        // Refunded is never in state Paid.
        var refundsToday = orders.Count(o => o.State == "Refunded" && o.CreatedAt.Date == day);
        var grossToday = today.Sum(o => o.Total);
        var grossMonth = todayMonth.Sum(o => o.Total);
        var avgBasket = today.Count > 0 ? grossToday / today.Count : 0m;
        // Hours since today's midnight, floored at one so the rate stays finite early in the day;
        // at 00:30 the divisor is 1, and at 10:00 with 25 paid orders the rate is 2.5.
        var hoursSinceOpen = Math.Max(1, (nowUtc - new DateTimeOffset(day, TimeSpan.Zero)).TotalHours);
        var txPerHour = today.Count / (decimal)hoursSinceOpen;
        // Refunds are divided by paid sales rather than by all orders, so 2 refunds against 8 paid
        // sales give 25, and the figure exceeds 100 when refunds outnumber sales.
        var refundRate = today.Count > 0
            ? (refundsToday / (decimal)today.Count) * 100m
            : 0m;

        return new RetailStoreDashboardKpis(
            grossToday,
            grossMonth,
            Math.Round(avgBasket, 2),
            Math.Round(txPerHour, 2),
            Math.Round(refundRate, 2));
    }

    public static IReadOnlyList<RetailStoreActionRow> ActionQueue(
        PosShift? openShift,
        IReadOnlyList<PosOrder> orders,
        DateTimeOffset nowUtc)
    {
        var rows = new List<RetailStoreActionRow>();
        var day = nowUtc.Date;

        if (openShift is null)
        {
            rows.Add(new RetailStoreActionRow(
                "no-shift",
                "SHIFT",
                "Closed",
                "—",
                "—",
                "open_shift",
                "Open shift / فتح الوردية",
                "day_open"));
        }
        else
        {
            rows.Add(new RetailStoreActionRow(
                openShift.Id.ToString(),
                openShift.Number,
                openShift.State,
                "Cashier",
                AgeLabel(openShift.OpenedAt, nowUtc),
                "reconcile",
                "Till reconcile / إقرار الصندوق",
                "till_reconcile"));

            // The Z-close row is added beneath the reconcile row only when the shift is Open and
            // holds expected cash.
            if (openShift.ExpectedCash > 0 && openShift.State == "Open")
            {
                rows.Add(new RetailStoreActionRow(
                    $"{openShift.Id}-z",
                    openShift.Number,
                    "Open",
                    "Cashier",
                    AgeLabel(openShift.OpenedAt, nowUtc),
                    "z_close",
                    "Z close / إغلاق Z",
                    "day_close"));
            }
        }

        // Takes today's draft, confirmed and payment-pending orders, newest first, at most 20. The
        // refund loop adds at most 10, so the list stays under the final cap of 50.
        foreach (var o in orders
                     .Where(o => o.CreatedAt.Date == day
                                 && o.State is "PaymentPending" or "Draft" or "Confirmed")
                     .OrderByDescending(o => o.CreatedAt)
                     .Take(20))
        {
            rows.Add(new RetailStoreActionRow(
                o.Id.ToString(),
                o.Number,
                o.State,
                "POS",
                AgeLabel(o.CreatedAt, nowUtc),
                "complete_sale",
                "Complete sale / إتمام البيع",
                "pos_handoff"));
        }

        foreach (var o in orders
                     .Where(o => o.State == "Refunded" && o.CreatedAt.Date == day)
                     .OrderByDescending(o => o.CreatedAt)
                     .Take(10))
        {
            rows.Add(new RetailStoreActionRow(
                o.Id.ToString(),
                o.Number,
                o.State,
                "POS",
                AgeLabel(o.CreatedAt, nowUtc),
                "return_review",
                "Return review / مراجعة مرتجع",
                "return_desk"));
        }

        return rows.Take(50).ToList();
    }

    private static string AgeLabel(DateTimeOffset at, DateTimeOffset now)
    {
        // Elapsed minutes are truncated and clamped at zero for future stamps; 150 minutes shows
        // 2h, and 3000 minutes is 50 hours, shown as 2d.
        var mins = (int)Math.Max(0, (now - at).TotalMinutes);
        if (mins < 60)
        {
            return $"{mins}m";
        }

        var hours = mins / 60;
        if (hours < 48)
        {
            return $"{hours}h";
        }

        return $"{hours / 24}d";
    }
}
