/*
 * Exercises the static organization rules: company normalization that edits the object in place
 * before validating it, the guard against deactivating the last active company or branch, and the
 * choice of a single default branch. Failures come back as results whose error code is checked,
 * VALIDATION for bad input and CONFLICT for the deactivation guard.
 */
using LanreRen.Core.Tenancy;

namespace LanreRen.Tests.Core;

public class OrganizationRulesTests
{
    /// <summary>
    /// Only the first row passes: padded or lower-case values are trimmed and upper-cased, and an
    /// empty status becomes Active. The later rows fail on inputs such as a three-letter or digit
    /// country, a two-letter currency, status Pending, month 13, a blank name or an empty code.
    /// </summary>
    [Theory]
    [InlineData(" demo ", " Demo Co ", " eg ", "egp", "", 7, true)]
    [InlineData("D", "N", "EGY", "EGP", "Active", 1, false)]
    [InlineData("D", "N", "E1", "EGP", "Active", 1, false)]
    [InlineData("D", "N", "EG", "EG", "Active", 1, false)]
    [InlineData("D", "N", "EG", "EGP", "Pending", 1, false)]
    [InlineData("D", "N", "EG", "EGP", "inactive", 13, false)]
    [InlineData("D", "  ", "EG", "EGP", "Active", 1, false)]
    [InlineData("", "N", "EG", "EGP", "Active", 1, false)]
    public void NormalizeCompany_canonicalises_in_place_then_validates(
        string code, string name, string country, string currency, string status, int fiscalMonth, bool ok)
    {
        var company = new Company
        {
            Code = code, Name = name, CountryCode = country, CurrencyCode = currency, Status = status,
            FiscalYearStartMonth = fiscalMonth,
        };

        var result = OrganizationRules.NormalizeCompany(company);

        Assert.Equal(ok, result.IsSuccess);
        if (!ok) Assert.Equal("VALIDATION", result.Error!.Value.Code);
        // Trimming and upper-casing are checked for every row, so they happen even when validation
        // then fails.
        Assert.Equal(code.Trim(), company.Code);
        Assert.Equal(country.Trim().ToUpperInvariant(), company.CountryCode);
        Assert.Equal(currency.Trim().ToUpperInvariant(), company.CurrencyCode);
        if (ok)
        {
            Assert.Equal("Active", company.Status);
            // The test leaves LocalName unset, and it must be filled from the trimmed Name.
            Assert.Equal("Demo Co", company.LocalName);
            Assert.False(string.IsNullOrWhiteSpace(company.Locale));
        }
    }

    [Theory]
    [InlineData(1, true, false)]
    [InlineData(2, true, true)]
    [InlineData(1, false, true)]
    public void The_last_active_company_or_branch_cannot_be_deactivated(int activeCount, bool deactivating, bool allowed)
    {
        var company = OrganizationRules.CanDeactivateCompany(activeCount, deactivating);
        var branch = OrganizationRules.CanDeactivateBranch(activeCount, deactivating);

        Assert.Equal(allowed, company.IsSuccess);
        Assert.Equal(allowed, branch.IsSuccess);
        if (!allowed) Assert.Equal("CONFLICT", branch.Error!.Value.Code);
    }

    [Fact]
    public void EnsureOneDefault_leaves_exactly_one_active_default()
    {
        var second = new Branch { Code = "B02", Status = "Active" };
        var first = new Branch { Code = "b01", Status = "Active" };
        var closed = new Branch { Code = "A00", Status = "Inactive", IsDefault = true };
        // No active branch is flagged here, so b01 is chosen over B02, and the inactive A00 loses
        // its flag.
        OrganizationRules.EnsureOneDefault([second, first, closed]);

        Assert.Equal([false, true, false], new[] { second.IsDefault, first.IsDefault, closed.IsDefault });

        var flagged = new Branch { Code = "X1", Status = "Active", IsDefault = true };
        var alsoFlagged = new Branch { Code = "A1", Status = "active", IsDefault = true };
        OrganizationRules.EnsureOneDefault([flagged, alsoFlagged]);

        // When two are flagged, X1, first in the list, keeps the flag although A1 has the lower
        // code.
        Assert.True(flagged.IsDefault);
        Assert.False(alsoFlagged.IsDefault);
    }
}
