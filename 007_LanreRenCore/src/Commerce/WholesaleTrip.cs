/*
 * Models a delivery trip on a route, with a vehicle, a driver and expense and collected amounts,
 * carrying stops for one party each, optionally linked to a fulfillment and an invoice. The
 * dashboard counts trips created today and treats any trip not "Closed" or "Cancelled" as open. A
 * "Dispatched" or "Delivering" trip created on an earlier day counts as overdue.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Commerce;

public sealed class WholesaleTrip : IOperatingActivityScoped
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }
    public string Number { get; set; } = string.Empty;
    public string RouteCode { get; set; } = string.Empty;
    public string VehicleCode { get; set; } = string.Empty;
    public Guid? DriverEmployeeId { get; set; }
    public string DriverName { get; set; } = string.Empty;
    public string State { get; set; } = "Draft";
    public decimal ExpenseAmount { get; set; }
    public decimal CollectedAmount { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? ClosedAt { get; set; }
    public List<WholesaleTripStop> Stops { get; set; } = [];
}

public sealed class WholesaleTripStop
{
    public Guid Id { get; set; }
    public Guid TripId { get; set; }
    public Guid PartyId { get; set; }
    public Guid? FulfillmentId { get; set; }
    public Guid? InvoiceId { get; set; }
    public int Sequence { get; set; }
    /// <summary>
    /// A stop starts as "Pending" and keeps separate loaded, delivered, returned and rejected
    /// quantities, plus a PodCaptured flag.
    /// </summary>
    public string Status { get; set; } = "Pending";
    public decimal LoadedQuantity { get; set; }
    public decimal DeliveredQuantity { get; set; }
    public decimal ReturnedQuantity { get; set; }
    public decimal RejectedQuantity { get; set; }
    public bool PodCaptured { get; set; }
}
