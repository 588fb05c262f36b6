/*
 * Holds one e-invoice record, with seller, buyer, amounts, tax type, submission identifiers and
 * the serialized payload, plus the status rules that govern it. Status begins at Draft and moves
 * along a chain of Validated, Approved, Signed and Submitted to Accepted or Rejected, with
 * Cancelled and Adjusted as side exits. CanMove judges a single step, and Next lists the statuses
 * offered from a given one.
 */
namespace LanreRen.Core.EInvoice;

public sealed class CanonicalEInvoice
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    /// <summary>
    /// Operating activity of the source document; the print view falls back to it when no seller
    /// activity code is set.
    /// </summary>
    public string? ActivityCode { get; set; }
    public Guid SourceInvoiceId { get; set; }
    public string DocumentKind { get; set; } = "I";
    public string InternalId { get; set; } = string.Empty;
    public string? SellerTaxId { get; set; }
    public string SellerName { get; set; } = string.Empty;
    public string? SellerAddress { get; set; }
    public string? SellerActivityCode { get; set; }
    public string? SellerBranch { get; set; }
    public string? BuyerTaxId { get; set; }
    public string BuyerName { get; set; } = string.Empty;
    public string? BuyerAddress { get; set; }
    public string BuyerType { get; set; } = "B";
    public string Currency { get; set; } = "EGP";
    public decimal Subtotal { get; set; }
    public decimal Discount { get; set; }
    public decimal ExtraDiscount { get; set; }
    public decimal Tax { get; set; }
    public decimal Total { get; set; }
    public string TaxType { get; set; } = "T1";
    public string? PaymentTerms { get; set; }
    /// <summary>
    /// EInvoiceLifecycle compares this as an exact, case-sensitive string, so "draft" matches no
    /// rule.
    /// </summary>
    public string Status { get; set; } = "Draft";
    public string? Uuid { get; set; }
    public string? SubmissionId { get; set; }
    public string PayloadJson { get; set; } = "{}";
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? SignedAt { get; set; }
    public DateTimeOffset? SubmittedAt { get; set; }
}

public static class EInvoiceLifecycle
{
    /// <summary>
    /// Lists every status name; CanMove and Next do not consult it.
    /// </summary>
    public static readonly string[] Allowed =
    [
        "Draft", "Validated", "Approved", "Signed", "Submitted",
        "Accepted", "Rejected", "Cancelled", "Adjusted"
    ];

    /// <summary>
    /// The specific pairs are tried first. After them, Cancelled is reachable from any status
    /// except Accepted, and Adjusted only from Accepted. Example: ("Submitted", "Rejected") is
    /// true, ("Accepted", "Cancelled") is false and ("Draft", "Adjusted") is false.
    /// </summary>
    public static bool CanMove(string from, string to) => (from, to) switch
    {
        ("Draft", "Validated") => true,
        ("Validated", "Approved") => true,
        ("Approved", "Signed") => true,
        ("Signed", "Submitted") => true,
        ("Submitted", "Accepted") => true,
        ("Submitted", "Rejected") => true,
        (_, "Cancelled") => from != "Accepted",
        (_, "Adjusted") => from == "Accepted",
        _ => false,
    };

    /// <summary>
    /// Gives the single forward step for each chain status, both outcomes for Submitted, Adjusted
    /// for Accepted, and Cancelled for anything else, including unknown strings.
    /// </summary>
    public static string[] Next(string from) => from switch
    {
        "Draft" => ["Validated"],
        "Validated" => ["Approved"],
        "Approved" => ["Signed"],
        "Signed" => ["Submitted"],
        "Submitted" => ["Accepted", "Rejected"],
        "Accepted" => ["Adjusted"],
        _ => ["Cancelled"],
    };
}
