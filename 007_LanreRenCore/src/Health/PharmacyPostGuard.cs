using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Health;

/// <summary>POST-time enforcement for pharmacy invariants (retail, wholesale, hospital dispense lines).</summary>
public static class PharmacyPostGuard
{
    /// <summary>
    /// Fails on the first line that hits an active sale block; an empty line list, or the flag
    /// being off, yields Ok.
    /// </summary>
    public static Result ValidateSalesRecall(IReadOnlyList<PharmacyRecall> recalls, IEnumerable<RecallSalesLine> lines, DateTimeOffset now)
    {
        if (!PharmacyFeatureFlags.RecallBlockEnabled)
            return Result.Ok();

        foreach (var line in lines)
        {
            // Uses the sale flag of recall lines, not the dispense flag.
            if (PharmacyRecallOps.IsSaleBlocked(recalls, line.ProductId, line.BatchCode, now))
                return Result.Fail("VALIDATION", "صنف ضمن سحب نشط — لا يمكن ترحيل فاتورة البيع أو POS.");
        }

        return Result.Ok();
    }
}

/// <summary>Product + batch pair for recall validation at POST.</summary>
public readonly record struct RecallSalesLine(Guid ProductId, string? BatchCode);
