// Stand-in for the sign-in service: the first commit has no route that issues tokens, so this
// small command signs a bearer token with the host's Jwt settings (Issuer, Audience, SigningKey)
// carrying the claims TenantContextMiddleware reads. It checks no password.
using System.Security.Claims;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace LanreRen.Stubs.SignIn;

public static class BearerToken
{
    /// <summary>Signs a token for the user, tenant and company with the host's <c>Jwt</c> section.</summary>
    public static string Create(IConfiguration jwt, Guid userId, Guid tenantId, Guid companyId, string email)
    {
        var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwt["SigningKey"]!));
        var minutes = int.TryParse(jwt["ExpiryMinutes"], out var m) ? m : 480;
        return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Issuer = jwt["Issuer"],
            Audience = jwt["Audience"],
            Expires = DateTime.UtcNow.AddMinutes(minutes),
            SigningCredentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256),
            Subject = new ClaimsIdentity(new[]
            {
                new Claim("sub", userId.ToString()),
                new Claim("email", email),
                new Claim("tenant_id", tenantId.ToString()),
                new Claim("company_id", companyId.ToString()),
            }),
        });
    }
}
