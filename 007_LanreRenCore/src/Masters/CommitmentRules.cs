using LanreRen.BuildingBlocks;
using LanreRen.Core.Commercial;

namespace LanreRen.Core.Masters;

/// <summary>
/// Pure-data helpers for project commitments.  Kept free of DB access
/// so they can be unit-tested without EF.
/// </summary>
public static class CommitmentRules
{
    /// <summary>
    /// Enforce basic invariants on a commitment row.  Returns Ok or
    /// a failure with a human-readable message.
    /// </summary>
    public static Result Normalize(ProjectCommitment row)
    {
        // Number and ProjectCode must not be null, since Trim is called on them without a check.
        row.Number       = row.Number.Trim();
        row.ProjectCode  = row.ProjectCode.Trim();
        row.SourceType   = string.IsNullOrWhiteSpace(row.SourceType) ? "PO" : row.SourceType.Trim();
        // Any unknown or null status becomes Open, and casing is normalized to one canonical form.
        row.Status       = row.Status?.Trim().ToUpperInvariant() switch
        {
            "PARTIAL"   => "Partial",
            "CLOSED"    => "Closed",
            "CANCELLED" => "Cancelled",
            _           => "Open",
        };
        row.Currency  = string.IsNullOrWhiteSpace(row.Currency) ? "SAR" : row.Currency.Trim().ToUpperInvariant();
        row.Notes     = string.IsNullOrWhiteSpace(row.Notes) ? null : row.Notes.Trim();
        // Negative amounts are clamped to zero. The result is always Ok, so callers never see a
        // failure from this method.
        row.CommittedAmount = Math.Max(0, row.CommittedAmount);
        row.ReceivedAmount  = Math.Max(0, row.ReceivedAmount);
        row.InvoicedAmount  = Math.Max(0, row.InvoicedAmount);
        return Result.Ok();
    }

    /// <summary>Build a fresh commitment from a purchase order.</summary>
    public static ProjectCommitment FromPurchaseOrder(Project project, CommercialOrder order)
    {
        return new ProjectCommitment
        {
            Id              = Guid.NewGuid(),
            TenantId        = order.TenantId,
            CompanyId       = order.CompanyId,
            BranchId        = order.BranchId,
            ProjectId       = project.Id,
            ProjectCode     = project.Code,
            Number          = order.Number,
            SourceType      = "PO",
            SourceId        = order.Id,
            PartyId         = order.PartyId,
            Status          = "Open",
            CommittedAmount = order.Total,
            ReceivedAmount  = 0m,
            InvoicedAmount  = 0m,
            Currency        = order.Currency,
            CommitmentDate  = order.OrderDate,
            Notes           = order.Notes,
        };
    }

    /// <summary>Update the status of a commitment based on amounts received vs. invoiced.</summary>
    public static void RefreshStatus(ProjectCommitment row)
    {
        // Cancelled is final and amounts never reopen it. Closed is not final: lowering the
        // invoiced amount can move it back to Partial or Open.
        if (string.Equals(row.Status, "Cancelled", StringComparison.OrdinalIgnoreCase)) return;
        // A zero commitment never closes; for example, 0 committed and 50 invoiced gives Partial.
        if (row.InvoicedAmount >= row.CommittedAmount && row.CommittedAmount > 0)
        {
            row.Status = "Closed";
        }
        else if (row.ReceivedAmount > 0 || row.InvoicedAmount > 0)
        {
            row.Status = "Partial";
        }
        else
        {
            row.Status = "Open";
        }
    }

    /// <summary>Apply a goods receipt amount to the commitment.</summary>
    public static void ApplyGoodsReceipt(ProjectCommitment row, decimal amount)
    {
        // A negative amount reverses a receipt, and the total is floored at zero instead of going
        // negative.
        row.ReceivedAmount = Math.Max(0, row.ReceivedAmount + amount);
        RefreshStatus(row);
    }

    /// <summary>Apply a purchase invoice amount to the commitment.</summary>
    public static void ApplyPurchaseInvoice(ProjectCommitment row, decimal amount)
    {
        row.InvoicedAmount = Math.Max(0, row.InvoicedAmount + amount);
        RefreshStatus(row);
    }
}
