using LanreRen.Core.Numbering;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Persistence;

/// <summary>
/// Allocation must stay unique even under concurrency; NextAsync retries when the collapsed number
/// already exists.
/// </summary>
public interface INumberingService
{
    /// Allocates the next number for a document type; for 'SALES' also selects the default series.
    /// Guarantees uniqueness of the final (collapsed) number, retrying on collision.
    Task<string> NextAsync(string docType, CancellationToken ct = default);
    /// Manual override: if a manual number is provided use it, otherwise allocate.
    Task<string> NextOrManualAsync(string docType, string? manual, CancellationToken ct = default);
    /// Preview the next number without consuming it.
    Task<string> PeekAsync(string docType, CancellationToken ct = default);
    /// Returns the resolved scheme (exposed for tests/inspection).
    Task<NumberingScheme> ResolveSchemeAsync(string docType, CancellationToken ct = default);
}
