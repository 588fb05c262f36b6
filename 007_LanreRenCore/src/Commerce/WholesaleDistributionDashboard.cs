/*
 * Turns already-loaded wholesale rows into dashboard figures. Build reduces fulfillments, trips,
 * returns, collections and credit evaluations to one KPI record. CreditExceptions pairs customers
 * with evaluations by list position, and OrdersBeforeFulfillment lists draft or under-reserved
 * orders; both sort their rows and keep at most 100. State checks are exact string matches.
 */
namespace LanreRen.Core.Commerce;

/// <summary>Aggregated counts for the distribution manager dashboard.</summary>
public static class WholesaleDistributionDashboard
{
    public static WholesaleDashboardKpis Build(
        IReadOnlyList<WholesaleFulfillmentOrder> fulfillments,
        IReadOnlyList<WholesaleTrip> trips,
        IReadOnlyList<WholesaleReturnRequest> returns,
        IReadOnlyList<WholesaleCollectionSettlement> collections,
        IReadOnlyList<WholesaleCreditEvaluation> creditRows,
        DateTimeOffset todayUtc)
    {
        // Compares the calendar date of todayUtc, in its own offset, with each row's CreatedAt
        // date in that row's offset.
        var day = todayUtc.Date;
        var openWs = fulfillments.Count(f => f.State is not ("Closed" or "Cancelled"));
        // Counts reserved or picking orders created at least two calendar days ago: if today is
        // the 10th, an order from the 8th counts and one from the 9th does not.
        var pendingRelease = fulfillments.Count(f => f.State is "Reserved" or "Picking" && f.CreatedAt.Date < day.AddDays(-1));
        var readyLoad = fulfillments.Count(f => f.State is "Picking" or "Packed");
        var tripsToday = trips.Count(t => t.CreatedAt.Date == day);
        // A dispatched or delivering trip counts as overdue once its creation date is any earlier
        // day.
        var overdueTrips = trips.Count(t => t.State is "Dispatched" or "Delivering" && t.CreatedAt.Date < day);
        // Adds up ReservedQuantity over every line of each order that is neither closed nor
        // cancelled, whatever the line's unit.
        var reservedStock = fulfillments
            .Where(f => f.State is not ("Closed" or "Cancelled"))
            .SelectMany(f => f.Lines)
            .Sum(l =>
            {
                return l.ReservedQuantity;
            });
        var collectionsToday = collections
            .Where(c => c.CreatedAt.Date == day && c.State != "Cancelled")
            .Sum(c => c.Amount);
        // Counts every evaluation whose Decision is not exactly "Allow"; this comparison is
        // case-sensitive.
        var creditExceptions = creditRows.Count(c => c.Decision != "Allow");
        var openReturns = returns.Count(r => r.State is not ("Settled" or "Cancelled" or "Rejected"));
        var openTrips = trips.Count(t => t.State is not ("Closed" or "Cancelled"));
        // The arguments are positional, so their order must match the KPI record's parameters.
        return new WholesaleDashboardKpis(
            openWs,
            pendingRelease,
            readyLoad,
            tripsToday,
            overdueTrips,
            creditExceptions,
            openReturns,
            openTrips,
            collectionsToday,
            reservedStock);
    }

    /// <summary>Credit deviations requiring a sales manager's decision.</summary>
    public static IReadOnlyList<WholesaleDashboardCreditException> CreditExceptions(
        IReadOnlyList<LanreRen.Core.Crm.Party> customers,
        IReadOnlyList<WholesaleCreditEvaluation> evaluations)
    {
        // Rows are matched by index, so each evaluation must sit at its customer's position;
        // unequal counts throw before any row is built.
        if (customers.Count != evaluations.Count)
        {
            throw new ArgumentException("customers and evaluations must align.");
        }

        var rows = new List<WholesaleDashboardCreditException>();
        for (var index = 0; index < customers.Count; index++)
        {
            var customer = customers[index];
            var evaluation = evaluations[index];
            if (string.Equals(evaluation.Decision, "Allow", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // With a positive limit the excess is never negative: a limit of 1000 and a projection
            // of 1250 give 250, while 900 gives 0. With no positive limit, the whole projected
            // amount counts as over.
            var over = evaluation.Limit > 0m
                ? Math.Max(0m, evaluation.Projected - evaluation.Limit)
                : evaluation.Projected;
            // Arms are tried in order, so a blocked evaluation gets "block" even when its decision
            // is "RequireApproval".
            var recommendation = evaluation.Decision switch
            {
                _ when evaluation.Blocked => ("block", "Block / حظر"),
                _ when string.Equals(evaluation.Decision, "RequireApproval", StringComparison.OrdinalIgnoreCase)
                    => ("approve", "Approve limit / موافقة"),
                _ => ("review", "Credit review / مراجعة"),
            };
            rows.Add(new WholesaleDashboardCreditException(
                PartyId: customer.Id,
                CustomerCode: customer.Code,
                CustomerName: string.IsNullOrWhiteSpace(customer.Name) ? customer.Code : customer.Name,
                Limit: evaluation.Limit,
                Exposure: evaluation.Outstanding,
                OverAmount: over,
                ActionCode: recommendation.Item1,
                ActionLabel: recommendation.Item2));
        }

        // Puts the largest excess first, breaks ties by name ignoring case, and keeps only the
        // first 100 rows.
        return rows
            .OrderByDescending(r => r.OverAmount)
            .ThenBy(r => r.CustomerName, StringComparer.OrdinalIgnoreCase)
            .Take(100)
            .ToList();
    }

    /// <summary>Orders that cannot ship, with a concrete remedy.</summary>
    public static IReadOnlyList<WholesaleDashboardBlockedOrder> OrdersBeforeFulfillment(
        IReadOnlyList<WholesaleFulfillmentOrder> fulfillments,
        IReadOnlyDictionary<Guid, LanreRen.Core.Crm.Party> customersById)
    {
        var rows = new List<WholesaleDashboardBlockedOrder>();
        foreach (var order in fulfillments)
        {
            if (order.State is "Closed" or "Cancelled")
            {
                continue;
            }

            // Only Draft and Reserved orders get past this check.
            if (order.State is not ("Draft" or "Reserved"))
            {
                continue;
            }

            // A line is short only when its reservation falls more than 0.0001 below the ordered
            // quantity: with 10 ordered, 9.99995 reserved is not short but 9.9 is.
            var short_ = order.Lines.Any(l => l.ReservedQuantity + 0.0001m < l.OrderedQuantity);
            // Draft orders are always listed; reserved orders only when a line is short.
            if (order.State == "Reserved" && !short_)
            {
                continue;
            }

            // If the customer is missing, the name falls back to the party id text; if the name is
            // blank, it falls back to the code.
            customersById.TryGetValue(order.PartyId, out var customer);
            var name = customer is null ? order.PartyId.ToString() : (string.IsNullOrWhiteSpace(customer.Name) ? customer.Code : customer.Name);
            var (reason, recommendation) = order.State == "Draft"
                ? ("awaiting_release", "Awaiting credit / release")
                : ("reservation", "Incomplete stock reservation");
            rows.Add(new WholesaleDashboardBlockedOrder(
                OrderId: order.Id,
                OrderNumber: order.Number,
                PartyId: order.PartyId,
                CustomerName: name,
                ReasonCode: reason,
                ReasonLabel: recommendation));
        }

        return rows
            .OrderByDescending(r => r.OrderNumber, StringComparer.OrdinalIgnoreCase)
            .Take(100)
            .ToList();
    }

    /// <summary>
    /// Returns the fixed set of eight report keys, built anew on every call.
    /// </summary>
    public static IReadOnlyList<string> CatalogReports() =>
    [
        "wholesale.daily-sales",
        "wholesale.sales-by-customer",
        "wholesale.sales-margin",
        "wholesale.customer-aging",
        "wholesale.stock-available",
        "wholesale.reserved-stock",
        "wholesale.delivery-performance",
        "wholesale.customer-returns",
    ];
}
