/*
 * Sends requests to the shared test host in three ways: with no token, with a token for a user
 * lacking the admin role, and as the demo admin. It checks each refusal's status code and, where
 * the handler gives one, its error text. Responses go through Send, which returns the status and
 * the parsed JSON body together.
 */
using System.Net.Http.Json;
using static LanreRen.Infrastructure.Seed.DatabaseSeeder;

namespace LanreRen.Tests.Host;

/// <summary>The refusals the handlers check: no token, no admin role, a duplicate, invalid input.</summary>
[Collection("host")]
public class HostErrorTests(HostFactory host)
{
    private readonly HttpClient _admin = host.Admin();

    [Theory]
    [InlineData("/v1/price-lists")]
    [InlineData("/v1/admin/security-pack")]
    [InlineData("/v1/stock-entries")]
    public async Task No_token_is_401(string route) =>
        Assert.Equal(401, (await host.CreateClient().GetAsync(route).Send()).Status);

    [Fact]
    public async Task A_user_without_the_administrator_role_gets_403_on_an_admin_route()
    {
        // The new user is given no role here, and its id from the 201 body is used to mint that
        // user's token.
        var (_, user) = await _admin.PostAsJsonAsync("/v1/admin/users",
            new { email = "plain@demo.local", displayName = "Plain", password = "Secret!123" }).Send();
        var plain = host.As(Guid.Parse(user.Str("id")), "plain@demo.local");

        var (status, body) = await plain.GetAsync("/v1/admin/security-pack").Send();
        Assert.Equal((403, "Administrator role required."), (status, body.Str("error")));
        // Routes without the admin gate still serve them.
        Assert.Equal(200, (await plain.GetAsync("/v1/price-lists").Send()).Status);
    }

    [Fact]
    public async Task Duplicates_are_409()
    {
        var user = new { email = "twice@demo.local", displayName = "Twice", password = "Secret!123" };
        Assert.Equal(201, (await _admin.PostAsJsonAsync("/v1/admin/users", user).Send()).Status);
        // Posting the same email a second time is the duplicate.
        Assert.Equal(409, (await _admin.PostAsJsonAsync("/v1/admin/users", user).Send()).Status);

        var (status, body) = await _admin.PatchAsJsonAsync($"/v1/companies/{DemoCompanyId}", new { code = "DEMO-SA" }).Send();
        Assert.Equal((409, "Company code already exists in this tenant."), (status, body.Str("error")));
    }

    [Fact]
    public async Task Invalid_input_is_400()
    {
        var (noLines, body) = await _admin.PostAsJsonAsync("/v1/stock-entries",
            new { kind = "Receipt", warehouseId = DemoWarehouseId, lines = Array.Empty<object>() }).Send();
        Assert.Equal((400, "At least one stock line is required."), (noLines, body.Str("error")));
        // Accent blue is refused, though J03 accepts #abc, and the purge needs DELETE in capitals,
        // as J02 sends it.
        Assert.Equal(400, (await _admin.PutAsJsonAsync("/v1/settings/shell", new { accent = "blue" }).Send()).Status);
        Assert.Equal(400, (await _admin.PostAsJsonAsync("/v1/admin/purge-transactions", new { confirm = "delete" }).Send()).Status);
    }
}
