using LanreRen.Core.Settings;
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Inventory;

/// <summary>Orchestration point sitting above raw ledger math.</summary>
public static class StockPostingService
{
    /// <summary>Validates the posting would leave stock positive unless
    /// settings opt in to negative balances.</summary>
    public static Result ValidatePost(
        IReadOnlyList<StockLedgerEntry> existingLedger,
        IReadOnlyList<StockLedgerEntry> proposedEntries,
        DateTimeOffset asOn,
        string? inventoryModuleSettingsJson)
    {
        // The settings flag is read first, so when negative stock is allowed the ledger is never
        // examined.
        if (Settings.InventoryModuleSettings.AllowNegativeStock(inventoryModuleSettingsJson))
            return Result.Ok();

        // The final false is passed as fixed; the allow-negative case already returned above.
        return StockEntryRules.EnsureNonNegativeBalances(existingLedger, proposedEntries, asOn, false);
    }

    /// <summary>Validates the proposed entries and returns them when the
    /// posting is allowed.</summary>
    public static Task<Result<IReadOnlyList<StockLedgerEntry>>> PreparePostAsync(
        IReadOnlyList<StockLedgerEntry> existingLedger,
        IReadOnlyList<StockLedgerEntry> proposedEntries,
        DateTimeOffset asOn,
        string? inventoryModuleSettingsJson,
        CancellationToken cancellationToken = default)
    {
        // Nothing is written here; on success the same proposed list is handed back for the caller
        // to post.
        var validation = ValidatePost(existingLedger, proposedEntries, asOn, inventoryModuleSettingsJson);
        if (!validation.IsSuccess)
        {
            // A failed result is assumed to carry an error; the code and message are copied into
            // the typed failure.
            var err = validation.Error!.Value;
            return Task.FromResult(
                Result.Fail<IReadOnlyList<StockLedgerEntry>>(err.Code, err.Message));
        }

        return Task.FromResult(
            Result.Ok<IReadOnlyList<StockLedgerEntry>>(proposedEntries));
    }
}
