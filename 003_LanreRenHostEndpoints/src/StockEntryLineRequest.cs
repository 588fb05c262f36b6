/*
 * Holds one requested line: a product id, a decimal quantity and optional notes.
 */
namespace LanreRen.Host.Endpoints;

/// <summary>
/// As a positional record, equality compares all three values, and Notes may be null.
/// </summary>
public sealed record StockEntryLineRequest(Guid ProductId, decimal Quantity, string? Notes);
