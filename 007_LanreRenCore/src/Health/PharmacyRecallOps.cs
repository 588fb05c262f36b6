/*
 * Checks active recalls against a product and optional batch. IsBlocked looks at recall lines
 * flagged for dispense blocking, and IsSaleBlocked at lines flagged for sale blocking. Both return
 * false while the recall-block feature flag is off, skip any recall whose status is not "Active"
 * (ignoring case) or whose start lies after now, and share MatchesRecallLine.
 */
namespace LanreRen.Core.Health;

/// <summary>Dispense/sale block — POST-time rule; batch match optional.</summary>
public static class PharmacyRecallOps
{
    public static bool IsBlocked(
        IEnumerable<PharmacyRecall> recalls,
        Guid? productId,
        string? batchCode,
        DateTimeOffset now)
    {
        if (!PharmacyFeatureFlags.RecallBlockEnabled)
            return false;

        var batch = string.IsNullOrWhiteSpace(batchCode) ? null : batchCode.Trim().ToUpperInvariant();

        foreach (var recall in recalls.Where(r =>
                     string.Equals(r.Status, "Active", StringComparison.OrdinalIgnoreCase)))
        {
            // A recall without EffectiveFrom applies at once. No end date is checked here.
            if (recall.EffectiveFrom is { } from && now < from)
                continue;

            if (MatchesRecallLine(recall, productId, batch, blockSale: false))
                return true;
        }

        return false;
    }

    public static bool IsSaleBlocked(
        IEnumerable<PharmacyRecall> recalls,
        Guid? productId,
        string? batchCode,
        DateTimeOffset now)
    {
        if (!PharmacyFeatureFlags.RecallBlockEnabled)
            return false;

        var batch = string.IsNullOrWhiteSpace(batchCode) ? null : batchCode.Trim().ToUpperInvariant();

        foreach (var recall in recalls.Where(r =>
                     string.Equals(r.Status, "Active", StringComparison.OrdinalIgnoreCase)))
        {
            if (recall.EffectiveFrom is { } from && now < from)
                continue;

            // This is the check ValidateSalesRecall uses at POST.
            if (MatchesRecallLine(recall, productId, batch, blockSale: true))
                return true;
        }

        return false;
    }

    private static bool MatchesRecallLine(PharmacyRecall recall, Guid? productId, string? batch, bool blockSale)
    {
        foreach (var line in recall.Lines.Where(l => blockSale ? l.BlockSale : l.BlockDispense))
        {
            // A null product on either the recall line or the input never matches.
            if (line.ProductId is null || productId is null || line.ProductId != productId)
                continue;
            // A line with no batch blocks every batch of the product, including input with no
            // batch.
            if (string.IsNullOrWhiteSpace(line.BatchCode))
                return true;
            // A batch-specific line needs an input batch, and the two are compared after trimming,
            // ignoring case.
            if (batch is not null && string.Equals(line.BatchCode.Trim(), batch, StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }
}
