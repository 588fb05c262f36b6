/*
 * Reports license status, activates a license code and starts a trial over HTTP, passing each
 * decision to LicenseStore with the current UTC time and flattening the returned LicenseStatus
 * into a single JSON shape.
 */
using LanreRen.Core.Licensing;

namespace LanreRen.Host.Endpoints;

public static class LicenseEndpoints
{
    public static void MapLicense(this WebApplication app)
    {
        // Unlike the i18n group, this group adds no authorization requirement.
        var group = app.MapGroup("/v1/license");

        group.MapGet("/status", (LicenseStore store) =>
        {
            var status = store.Current(DateTimeOffset.UtcNow);
            return Results.Ok(Snapshot(status));
        });

        group.MapPost("/activate", (ActivateLicenseRequest request, LicenseStore store) =>
        {
            // A missing code is passed as an empty string; a failed activation still returns the
            // full snapshot with status 400, so clients read the reason from the same fields.
            var status = store.Activate(request.Code ?? "", DateTimeOffset.UtcNow);
            return status.Valid
                ? Results.Ok(Snapshot(status))
                : Results.BadRequest(Snapshot(status));
        });

        group.MapPost("/start-trial", (LicenseStore store) =>
        {
            // The trial length is fixed here rather than taken from the request.
            var status = store.StartTrial(DateTimeOffset.UtcNow, 15);
            return Results.Ok(Snapshot(status));
        });
    }

    /// <summary>
    /// Document fields use null-conditional access, so when no license document is loaded they
    /// serialize as null while the flags still report the state.
    /// </summary>
    private static object Snapshot(LicenseStatus status) => new
    {
        valid = status.Valid,
        allowed = status.Allowed,
        missing = status.Missing,
        expired = status.Expired,
        invalid = status.Invalid,
        isTrial = status.IsTrial,
        trialExpired = status.TrialExpired,
        warning = status.Warning,
        mode = status.Mode,
        daysRemaining = status.DaysRemaining,
        trialEndsAt = status.TrialEndsAt,
        message = status.Message,
        companyName = status.Document?.CompanyName,
        phone = status.Document?.Phone,
        registryNumber = status.Document?.RegistryNumber,
        activity = status.Document?.Activity,
        expiresAt = status.Document?.ExpiresAt,
        reference = "DOC-0136"
    };

    public sealed record ActivateLicenseRequest(string? Code);
}
