/*
 * Checks the account-code rules: qualifying a local code with company and branch prefixes, parsing
 * a code back into its three parts, matching books by company and branch, splitting a dashed
 * main-sub code, and rejecting renumbering plans that clash with codes being kept. Each test calls
 * static helpers directly with literal inputs and shares no state.
 */
using LanreRen.Core.Masters;

namespace LanreRen.Tests.Core;

public class AccountNumberingTests
{
    [Fact]
    public void Two_branches_never_share_a_code_while_the_local_part_stays_the_same()
    {
        var hq = AccountNumbering.Qualify(" DEMO ", " HQ ", " 1010 ");
        // Passing an already qualified code swaps its prefix instead of nesting it: "DEMO/HQ/1010"
        // under BR2 becomes "DEMO/BR2/1010", and requalifying under HQ returns the same string.
        var branch = AccountNumbering.Qualify("DEMO", "BR2", hq);

        Assert.Equal("DEMO/HQ/1010", hq);
        Assert.Equal("DEMO/BR2/1010", branch);
        Assert.Equal(hq, AccountNumbering.Qualify("DEMO", "HQ", hq));
        Assert.Equal("1010", AccountNumbering.LocalOf(branch));

        var company = Guid.NewGuid();
        var hqAccount = new Account { CompanyId = company, BranchId = Guid.NewGuid() };
        // SameBooks needs both CompanyId and BranchId to match, so a difference in either one
        // gives false.
        Assert.False(AccountNumbering.SameBooks(hqAccount, new Account { CompanyId = company, BranchId = Guid.NewGuid() }));
        Assert.False(AccountNumbering.SameBooks(hqAccount, new Account { CompanyId = Guid.NewGuid(), BranchId = hqAccount.BranchId }));
        Assert.True(AccountNumbering.SameBooks(hqAccount, new Account { CompanyId = company, BranchId = hqAccount.BranchId }));
    }

    [Theory]
    [InlineData("DEMO/HQ/1010", true, "DEMO", "HQ", "1010")]
    [InlineData(" DEMO / HQ / 1010 ", true, "DEMO", "HQ", "1010")]
    [InlineData("1010", false, "", "", "")]
    [InlineData("DEMO//1010", false, "", "", "")]
    [InlineData("A/B/C/D", false, "", "", "")]
    [InlineData(null, false, "", "", "")]
    public void TryParse_accepts_exactly_three_non_blank_parts(string? code, bool ok, string company, string branch, string local)
    {
        // On failure all three outputs are expected to be empty strings rather than null, and
        // parts are trimmed, so spaces around the slashes still parse.
        Assert.Equal(ok, AccountNumbering.TryParse(code, out var c, out var b, out var l));
        Assert.Equal((company, branch, local), (c, b, l));
    }

    [Fact]
    public void Oracle_split_takes_main_and_sub_from_either_side_of_a_dash()
    {
        // In "11-5" the main part is expected zero-padded to three digits ("011") and the sub part
        // to four digits ("0005").
        Assert.Equal(new CoaOracleSegmentResolver.MainSubSplit("011", "0005"), CoaOracleSegmentResolver.SplitMainSub("11-5"));
    }

    [Fact]
    public void Renumber_validation_refuses_a_proposed_code_that_a_kept_account_still_holds()
    {
        static AccountRenumberSimulationRow Row(string oldCode, string newCode, string status) =>
            new(Guid.NewGuid(), oldCode, "", "", newCode, "", "", 0, 0, 0m, status, "");

        // The Locked row keeps "DEMO/HQ/1010". Proposing "DEMO/HQ/1020" is free and passes, while
        // proposing "DEMO/HQ/1010" on the next line clashes with the kept code and is refused,
        // even though that row's own old code differs by a space.
        Assert.True(AccountRenumberingEngine.ValidateSimulation([Row("DEMO/HQ/1010", "", "Locked"), Row("DEMO/HQ/ 1020", "DEMO/HQ/1020", "Proposed")]).IsSuccess);
        Assert.False(AccountRenumberingEngine.ValidateSimulation([Row("DEMO/HQ/1010", "", "Locked"), Row("DEMO/HQ/ 1010", "DEMO/HQ/1010", "Proposed")]).IsSuccess);
    }
}
