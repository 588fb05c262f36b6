/*
 * Enforces the reconciliation workflow on the in-memory header and line objects, returning Result
 * codes VALIDATION, CONFLICT or FORBIDDEN instead of throwing. Normalize and NormalizeLine trim
 * text and derive the state fields. Match and Unmatch link or clear a line's payment only while
 * the header is Draft, and Submit moves a header with at least one matched line to Submitted. The
 * caller supplies the payment ids already matched elsewhere, so cross-reconciliation uniqueness
 * rests on that collection.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Commercial;

namespace LanreRen.Core.Masters;

public static class BankReconciliationRules
{
    public static Result Normalize(BankReconciliation row)
    {
        row.Number = row.Number.Trim();
        row.Memo = row.Memo.Trim();
        // Anything but a case-insensitive Submitted, including unknown text, collapses to Draft.
        row.State = string.Equals(row.State, "Submitted", StringComparison.OrdinalIgnoreCase) ? "Submitted" : "Draft";
        // Trimming has already happened, so a failed result still leaves the row modified.
        if (row.CashBookId == Guid.Empty)
        {
            return Result.Fail("VALIDATION", "Cash book is required.");
        }

        return string.IsNullOrWhiteSpace(row.Number) ? Result.Fail("VALIDATION", "Reconciliation number is required.") : Result.Ok();
    }

    public static Result NormalizeLine(BankReconciliationLine line)
    {
        line.Memo = line.Memo.Trim();
        // Status is recomputed from PaymentId, overriding whatever value came in.
        line.Status = line.PaymentId is null ? "Open" : "Matched";
        return line.Amount == 0 ? Result.Fail("VALIDATION", "Statement line amount cannot be zero.") : Result.Ok();
    }

    public static Result Match(
        BankReconciliation rec,
        BankReconciliationLine line,
        CommercialPayment payment,
        IReadOnlyCollection<Guid> alreadyMatchedPaymentIds)
    {
        if (!string.Equals(rec.State, "Draft", StringComparison.OrdinalIgnoreCase))
        {
            return Result.Fail("CONFLICT", "Submitted reconciliations cannot be matched.");
        }

        // Relinking the same payment succeeds at once, ahead of the posted, company and duplicate
        // checks, so a line's own payment listed in alreadyMatchedPaymentIds does not raise a
        // conflict.
        if (line.PaymentId == payment.Id)
        {
            return Result.Ok();
        }

        if (!string.Equals(payment.State, "Posted", StringComparison.OrdinalIgnoreCase))
        {
            return Result.Fail("VALIDATION", "Only posted payments can be matched.");
        }

        if (payment.CompanyId != rec.CompanyId)
        {
            return Result.Fail("FORBIDDEN", "Payment belongs to another company.");
        }

        if (alreadyMatchedPaymentIds.Contains(payment.Id))
        {
            return Result.Fail("CONFLICT", "Payment is already matched on a reconciliation.");
        }

        // Lines are signed and payments are compared unsigned: a line of -250.00 matches a payment
        // of 250.00, and the sign check below then decides the direction.
        if (payment.Amount != Math.Abs(line.Amount))
        {
            return Result.Fail("VALIDATION", "Payment amount does not match the statement line.");
        }

        var receive = string.Equals(payment.Direction, "Receive", StringComparison.OrdinalIgnoreCase);
        // Receive needs a positive line, and any other direction needs a negative one, so a
        // non-Receive payment of 250 against a line of +250 fails here.
        if ((receive && line.Amount < 0) || (!receive && line.Amount > 0))
        {
            return Result.Fail("VALIDATION", "Payment direction does not match the statement line sign.");
        }

        // Any payment previously on the line is replaced without further checks on it.
        line.PaymentId = payment.Id;
        line.Status = "Matched";
        return Result.Ok();
    }

    public static Result Unmatch(BankReconciliation rec, BankReconciliationLine line)
    {
        if (!string.Equals(rec.State, "Draft", StringComparison.OrdinalIgnoreCase))
        {
            return Result.Fail("CONFLICT", "Submitted reconciliations cannot be unmatched.");
        }

        // Clears the link whether or not the line was matched.
        line.PaymentId = null;
        line.Status = "Open";
        return Result.Ok();
    }

    public static Result Submit(BankReconciliation rec)
    {
        // Submitting an already submitted reconciliation is an idempotent success.
        if (string.Equals(rec.State, "Submitted", StringComparison.OrdinalIgnoreCase))
        {
            return Result.Ok();
        }

        // Open lines may remain, since one matched line is enough.
        if (!rec.Lines.Any(l => l.PaymentId is not null))
        {
            return Result.Fail("VALIDATION", "Submit requires at least one matched payment.");
        }

        rec.State = "Submitted";
        return Result.Ok();
    }
}
