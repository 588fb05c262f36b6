/*
 * String constants for wholesale trading: price rule kinds, credit decisions, and state values for
 * fulfillment, delivery trips, returns, return dispositions and general documents. Each value
 * equals its member name. Names such as Draft, Closed, Cancelled and Rejected recur across sets
 * with identical strings, so a stored value must be read against its own field.
 */
namespace LanreRen.Core.Commerce;

/// <summary>
/// Price rule kinds. Declaration order here sets no precedence between them.
/// </summary>
public static class WholesalePriceKinds
{
    public const string CustomerSpecific = "CustomerSpecific";
    public const string CustomerGroup = "CustomerGroup";
    public const string Promotion = "Promotion";
    public const string QuantityBreak = "QuantityBreak";
    public const string Standard = "Standard";
    /// <summary>Publisher/school/exam-body rate override for a specific season+lead/core slot.</summary>
    public const string Contract = "Contract";
    /// <summary>Branch/district rate override — persistence slice follows commerce rules.</summary>
    public const string Territory = "Territory";
}

/// <summary>
/// The three outcomes of a credit decision: proceed, hold for approval, or refuse.
/// </summary>
public static class WholesaleCreditDecisions
{
    public const string Allow = "Allow";
    public const string RequireApproval = "RequireApproval";
    public const string Block = "Block";
}

/// <summary>
/// Delivered and PartialDelivered are separate values, so a partly delivered fulfillment never
/// reads as Delivered.
/// </summary>
public static class WholesaleFulfillmentStates
{
    public const string Draft = "Draft";
    public const string Reserved = "Reserved";
    public const string Picking = "Picking";
    public const string Packed = "Packed";
    public const string Issued = "Issued";
    public const string Loaded = "Loaded";
    public const string Delivered = "Delivered";
    public const string PartialDelivered = "PartialDelivered";
    public const string Closed = "Closed";
    public const string Cancelled = "Cancelled";
}

/// <summary>
/// Trip state values, including Settling as a value of its own before Closed appears in the list.
/// </summary>
public static class WholesaleTripStates
{
    public const string Draft = "Draft";
    public const string Planned = "Planned";
    public const string Loading = "Loading";
    public const string Dispatched = "Dispatched";
    public const string Delivering = "Delivering";
    public const string Settling = "Settling";
    public const string Closed = "Closed";
    public const string Cancelled = "Cancelled";
}

/// <summary>
/// Return state values. Received and Inspected are separate values, and Rejected is a possible
/// state.
/// </summary>
public static class WholesaleReturnStates
{
    public const string Draft = "Draft";
    public const string Submitted = "Submitted";
    public const string Approved = "Approved";
    public const string Received = "Received";
    public const string Inspected = "Inspected";
    public const string Settled = "Settled";
    public const string Rejected = "Rejected";
    public const string Cancelled = "Cancelled";
}

/// <summary>
/// Rejected here describes returned goods and shares its string with the Rejected state of returns
/// and documents.
/// </summary>
public static class WholesaleReturnDispositions
{
    public const string GoodStock = "GoodStock";
    public const string Damaged = "Damaged";
    public const string Rejected = "Rejected";
}

/// <summary>
/// State values for wholesale documents: Draft, Submitted, Approved, Rejected, Settled and
/// Cancelled.
/// </summary>
public static class WholesaleDocStates
{
    public const string Draft = "Draft";
    public const string Submitted = "Submitted";
    public const string Approved = "Approved";
    public const string Rejected = "Rejected";
    public const string Settled = "Settled";
    public const string Cancelled = "Cancelled";
}
