namespace LanreRen.Core.Data;

/// <summary>
/// Result of a single database health probe.
/// </summary>
/// <param name="Ok">True when the probe succeeded.</param>
/// <param name="Provider">Provider that was probed.</param>
/// <param name="ElapsedMs">Milliseconds observed for the probe.</param>
/// <param name="ErrorCode">Optional provider-specific error code.</param>
/// <param name="Message">Optional human-readable failure reason.</param>
public sealed record DatabaseHealthResult(
    bool Ok,
    string Provider,
    long ElapsedMs,
    string? ErrorCode = null,
    string? Message = null);
