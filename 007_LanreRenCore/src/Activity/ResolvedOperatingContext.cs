namespace LanreRen.Core.Activity;

/// <summary>Aggregate for operating activity resolution (DDD domain service output).</summary>
public sealed record ResolvedOperatingContext(
    OperatingBooks Books,
    string? HeaderActivityCode,
    string? EffectiveActivityCode,
    ActivityProfile Profile,
    IReadOnlyList<string> EntitlementCapabilities);
