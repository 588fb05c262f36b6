/*
 * Checks ChartOfAccounts.ValidatePosting on a list of codes. Each code must match an account by
 * full code in any case, or bare by its local code, and must be active, unfrozen and not a header.
 * Failures return VALIDATION, with a message fragment that differs per cause.
 */
using LanreRen.Core.Masters;

namespace LanreRen.Tests.Core;

public class ChartOfAccountsTests
{
    /// <summary>
    /// 1040 has a blank Kind and Status yet is accepted, so blanks pass as posting and active; 1020
    /// and 1030 leave Kind unset.
    /// </summary>
    private static readonly Account[] Accounts =
    [
        new() { Code = "DEMO/HQ/1000", LocalCode = "1000", Kind = "Header" },
        new() { Code = "DEMO/HQ/1010", LocalCode = "1010", Kind = "Posting" },
        new() { Code = "DEMO/HQ/1020", LocalCode = "1020", IsFrozen = true },
        new() { Code = "DEMO/HQ/1030", LocalCode = "1030", Status = "Inactive" },
        new() { Code = "DEMO/HQ/1040", LocalCode = "1040", Kind = "", Status = "" },
    ];

    [Theory]
    [InlineData("DEMO/HQ/1010", null)]
    [InlineData("demo/hq/1010", null)]
    [InlineData("1010", null)]
    [InlineData("DEMO/HQ/1040", null)]
    [InlineData("DEMO/BR2/1010", "غير موجود")]
    [InlineData("DEMO/HQ/9999", "غير موجود")]
    [InlineData("DEMO/HQ/1000", "تجميعي")]
    [InlineData("DEMO/HQ/1020", "مجمّد")]
    [InlineData("DEMO/HQ/1030", "غير نشط")]
    public void ValidatePosting_accepts_only_existing_active_unfrozen_posting_accounts(string code, string? failure)
    {
        // The valid 1010 always comes first, so a failure can only come from the code under test.
        // DEMO/BR2/1010 fails although its local part matches, so a full code must match in full.
        var result = ChartOfAccounts.ValidatePosting(["DEMO/HQ/1010", code], Accounts);

        Assert.Equal(failure is null, result.IsSuccess);
        if (failure is not null)
        {
            Assert.Equal("VALIDATION", result.Error!.Value.Code);
            Assert.Contains(failure, result.Error.Value.Message);
        }
    }
}
