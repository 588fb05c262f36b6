/*
 * Holds master data string constants for BOQ overrun codes, chart-of-accounts statuses, custody
 * statuses, guarantee types, IPC deduction bases and project document types. Most values match
 * their member names, but the BOQ codes use upper-case BOQ_ prefixed text and the IPC document
 * type is upper-case IPC.
 */
namespace LanreRen.Core.Masters;

/// <summary>
/// These values are upper snake case, unlike the other sets here, and must be matched in that exact
/// form.
/// </summary>
public static class BoqOverrunCodes
{
    public const string Quantity = "BOQ_QUANTITY_OVERRUN";
    public const string Budget = "BOQ_BUDGET_OVERRUN";
    public const string NotApproved = "BOQ_NOT_APPROVED";
    public const string SectionPosting = "BOQ_SECTION_POSTING";
}

/// <summary>
/// The combination and hierarchy sets have identical texts, so their values are interchangeable
/// strings.
/// </summary>
public static class CoaCombinationStatuses
{
    public const string Active = "Active";
    public const string Inactive = "Inactive";
}

public static class CoaHierarchyStatuses
{
    public const string Active = "Active";
    public const string Inactive = "Inactive";
}

public static class CustodyStatuses
{
    public const string Draft = "Draft";
    public const string Issued = "Issued";
    public const string Settled = "Settled";
    public const string Returned = "Returned";
    public const string Cancelled = "Cancelled";
}

public static class GuaranteeTypes
{
    public const string PerformanceBond = "PerformanceBond";
    public const string AdvanceGuarantee = "AdvanceGuarantee";
    public const string RetentionGuarantee = "RetentionGuarantee";
    public const string Warranty = "Warranty";
    public const string BidBond = "BidBond";
    public const string Insurance = "Insurance";
}

/// <summary>
/// Three basis values; Days is a separate basis from Fixed and Percent.
/// </summary>
public static class IpcDeductionBasis
{
    public const string Fixed = "Fixed";
    public const string Percent = "Percent";
    public const string Days = "Days";
}

public static class ProjectDocumentTypes
{
    /// <summary>
    /// The value is IPC in capitals while the member is Ipc.
    /// </summary>
    public const string Ipc = "IPC";
    public const string SalesInvoice = "SalesInvoice";
    public const string PurchaseInvoice = "PurchaseInvoice";
    public const string Journal = "Journal";
    public const string Payment = "Payment";
    public const string ChangeOrder = "ChangeOrder";
    public const string Commitment = "Commitment";
    public const string Custody = "Custody";
}
