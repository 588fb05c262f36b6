/*
 * Checks how grants decide a request: wildcards and case-insensitive matching for allows, a
 * matching deny overriding them, and refusal when nothing matches.
 */
using LanreRen.Core.Security;

namespace LanreRen.Tests.Core;

public class PermissionEvaluatorTests
{
    private static PermissionGrant Grant(string docType, string action, bool deny = false) =>
        new() { DocType = docType, Action = action, Deny = deny };

    [Theory]
    [InlineData("invoice", "post", true)]
    [InlineData("customer", "READ", true)]
    [InlineData("customer", "delete", false)]
    [InlineData("Invoice", "DELETE", false)]
    public void A_matching_deny_wins_over_any_allow_and_no_match_refuses(string docType, string action, bool expected)
    {
        PermissionGrant[] grants = [Grant("invoice", "*"), Grant("*", "read"), Grant("invoice", "delete", deny: true)];

        Assert.Equal(expected, new PermissionEvaluator().Authorize(grants, docType, action));
    }

    [Fact]
    public void A_request_for_everything_is_refused_as_soon_as_anything_is_denied()
    {
        var evaluator = new PermissionEvaluator();
        PermissionGrant[] admin = [Grant("*", "*")];
        PermissionGrant[] adminWithDeny = [Grant("*", "*"), Grant("invoice", "delete", deny: true)];

        Assert.True(evaluator.Authorize(admin, "*", "*"));
        Assert.False(evaluator.Authorize(adminWithDeny, "*", "*"));
        Assert.True(evaluator.Authorize(adminWithDeny, "invoice", "post"));
    }
}
