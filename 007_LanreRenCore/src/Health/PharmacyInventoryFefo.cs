/*
 * Declares value records for FEFO checks: a batch balance, and a suggested batch with its
 * sufficiency flag.
 */
namespace LanreRen.Core.Health;

/// <summary>In-memory batch slice for FEFO checks.</summary>
public readonly record struct BatchBalance(string BatchCode, DateTimeOffset? ExpiryDate, decimal Quantity);

public readonly record struct FefoSuggestion(string? BatchCode, DateTimeOffset? ExpiryDate, decimal AvailableQuantity, bool Sufficient);
