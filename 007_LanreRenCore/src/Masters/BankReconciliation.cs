/*
 * Holds a bank reconciliation header for one cash book, with its statement lines, each of which
 * may be linked to a payment. State and Status are plain strings whose values
 * BankReconciliationRules normalizes and updates.
 */
namespace LanreRen.Core.Masters;

public sealed class BankReconciliation
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid CashBookId { get; set; }
    public string Number { get; set; } = string.Empty;
    public DateTimeOffset StatementDate { get; set; }
    public decimal StatementBalance { get; set; }
    public string Memo { get; set; } = string.Empty;
    /// <summary>
    /// Normalize reduces this to Draft or Submitted, and any other text becomes Draft.
    /// </summary>
    public string State { get; set; } = "Draft";
    public DateTimeOffset CreatedAt { get; set; }
    public List<BankReconciliationLine> Lines { get; set; } = new();
}

public sealed class BankReconciliationLine
{
    public Guid Id { get; set; }
    public Guid ReconciliationId { get; set; }
    public DateTimeOffset LineDate { get; set; }
    public string Memo { get; set; } = string.Empty;
    /// <summary>
    /// Signed, and the sign must agree with the direction of the matched payment.
    /// </summary>
    public decimal Amount { get; set; }
    public Guid? PaymentId { get; set; }
    /// <summary>
    /// Recomputed from PaymentId by the rules: Matched when a payment is linked, Open otherwise.
    /// </summary>
    public string Status { get; set; } = "Open";
}
