namespace LanreRen.Core.Licensing;

/// <summary>
/// The outcome of checking the stored licence or trial. Allowed says whether the program may be
/// used; Mode is one of "licensed", "trial", "trial_expired", "expired" or "locked".
/// </summary>
public sealed class LicenseStatus
{
    public bool Valid { get; init; }
    public bool Allowed { get; init; }
    public bool Missing { get; init; }
    public bool Expired { get; init; }
    public bool Invalid { get; init; }
    public bool IsTrial { get; init; }
    public bool TrialExpired { get; init; }
    public bool Warning { get; init; }
    public string Mode { get; init; } = string.Empty;
    public int DaysRemaining { get; init; }
    public DateTimeOffset? TrialEndsAt { get; init; }
    public string Message { get; init; } = string.Empty;

    /// <summary>The licence contents, only once its signature has been verified.</summary>
    public LicenseDocument? Document { get; init; }
}
