/*
 * Fills the request-scoped tenant context from the authenticated user's claims, then passes the
 * request on to the next middleware. Unauthenticated requests go through without any tenant values
 * being set. Ids that are missing or don't parse as GUIDs are skipped, so the context keeps
 * whatever it held before.
 */
using System.Security.Claims;
using LanreRen.BuildingBlocks;

namespace LanreRen.Host.Middleware;

/// <summary>
/// Populates the request-scoped <see cref="TenantContext"/> from the JWT
/// claims (and falls back to optional headers, useful in local dev before
/// the frontend wires up the token).
/// </summary>
public sealed class TenantContextMiddleware
{
    private readonly RequestDelegate _next;

    public TenantContextMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    /// <summary>
    /// The tenant context comes in as an Invoke parameter, so a scoped instance is resolved for
    /// each request.
    /// </summary>
    public async Task Invoke(HttpContext context, TenantContext tenant)
    {
        if (context.User.Identity?.IsAuthenticated ?? false)
        {
            // System.Security.Claims.ClaimTypes.* short constants (Sub / Email) are
            // remapped by JsonWebTokenHandler.CreateClaimsIdentity(). Use the
            // schemas.xmlsoap URIs instead — those are what the remap produces.
            var sub = context.User.FindFirstValue("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")
                      ?? context.User.FindFirstValue("sub");
            var tenantId = context.User.FindFirstValue("tenant_id");
            var companyId = ClaimOrHeader(context, "company_id", "X-Company-Id");
            var branchId = ClaimOrHeader(context, "branch_id", "X-Branch-Id");

            if (Guid.TryParse(sub, out var userId))
            {
                tenant.UserId = userId;
            }

            if (Guid.TryParse(tenantId, out var tid))
            {
                tenant.TenantId = tid;
            }

            if (Guid.TryParse(companyId, out var cid))
            {
                tenant.CompanyId = cid;
            }

            if (Guid.TryParse(branchId, out var bid))
            {
                tenant.BranchId = bid;
            }

            tenant.Email = context.User.FindFirstValue("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress")
                           ?? context.User.FindFirstValue("email");
            // The locale comes from the X-Locale header, then the locale claim, then the first
            // Accept-Language entry.
            tenant.Locale = HeaderOrClaim(context, "X-Locale", "locale")
                            ?? FirstLanguage(context.Request.Headers.AcceptLanguage.ToString());
        }

        await _next(context);
    }

    /// <summary>
    /// A header that is only whitespace counts as absent and falls back to the claim.
    /// </summary>
    private static string? HeaderOrClaim(HttpContext context, string header, string claim) =>
        context.Request.Headers.TryGetValue(header, out var v) && !string.IsNullOrWhiteSpace(v)
            ? v.ToString()
            : context.User.FindFirstValue(claim);

    /// <summary>
    /// This is the reverse priority of HeaderOrClaim, so the header is read only when the claim is
    /// missing.
    /// </summary>
    private static string? ClaimOrHeader(HttpContext context, string claim, string header) =>
        context.User.FindFirstValue(claim)
        ?? (context.Request.Headers.TryGetValue(header, out var v) && !string.IsNullOrWhiteSpace(v)
            ? v.ToString()
            : null);

    private static string? FirstLanguage(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }
        // For "fr-CA;q=0.9, en;q=0.8" this keeps "fr-CA", splitting first on the comma and then on
        // the semicolon.
        var first = raw.Split(',')[0].Split(';')[0].Trim();
        // Input like ",en" gives an empty first entry and returns null; it does not move on to the
        // second entry.
        return string.IsNullOrWhiteSpace(first) ? null : first;
    }
}
