/*
 * Tests HealthOps.Split, which divides a discounted service line between payer and patient under
 * an insurance policy. It also covers each case where the payer share is zero, with the reason
 * that case reports.
 */
using LanreRen.Core.Health;

namespace LanreRen.Tests.Core;

public class HealthOpsTests
{
    private static readonly DateTimeOffset AsOf = new(2025, 4, 10, 10, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// A new policy on each call, because the second test changes its status and ValidTo.
    /// </summary>
    private static InsurancePolicy Policy() => new()
    {
        Status = "Active", Deductible = 60m, DeductibleConsumed = 10m, CoveragePercent = 80m,
        CopayFixed = 10m, CopayPercent = 10m, ExcludedCategories = "Dental, cosmetic",
    };

    /// <summary>
    /// The test expects −1 to leave the share uncapped. A remaining limit of 50 or an approval of
    /// 30 caps the 81, and a limit of 0 leaves the payer nothing, which reports ZeroPayerShare.
    /// </summary>
    [Theory]
    [InlineData(-1, -1, 81)]
    [InlineData(50, -1, 50)]
    [InlineData(-1, 30, 30)]
    [InlineData(0, -1, 0)]
    public void Split_applies_discount_deductible_coverage_copay_then_the_limit_and_approval_caps(
        double remainingLimit, double approved, double payer)
    {
        // 200 less 10% = 180; 50 deductible left → 130 claimable; 80% = 104 less copay 10 + 13 = 81.
        var split = HealthOps.Split(Policy(), "Lab", 200m, 10m, insurable: true, AsOf, (decimal)remainingLimit, (decimal)approved);

        Assert.Equal((200m, 20m), (split.Gross, split.Discount));
        Assert.Equal((decimal)payer, split.PayerShare);
        // The patient pays the discounted 180 less the payer share, so the discount is taken
        // before the split.
        Assert.Equal(180m - (decimal)payer, split.PatientShare);
        Assert.Equal(payer > 0, split.IsCovered);
        Assert.Equal(payer > 0 ? null : "ZeroPayerShare", split.ExclusionReason);
    }

    [Theory]
    [InlineData(false, "Lab", "Active", 30, "ServiceNotInsurable")]
    [InlineData(true, "COSMETIC", "Active", 30, "CategoryExcluded")]
    [InlineData(true, "Lab", "Suspended", 30, "NoActivePolicy")]
    [InlineData(true, "Lab", "Active", -1, "NoActivePolicy")]
    public void An_uncovered_line_falls_wholly_on_the_patient(bool insurable, string category, string status, int validForDays, string reason)
    {
        // A non-insurable service and an excluded category, matched in any case against the comma
        // list, each give their own reason. A suspended policy and one whose ValidTo fell a day
        // before AsOf both give NoActivePolicy. The patient then bears the whole 180.
        var policy = Policy();
        policy.Status = status;
        policy.ValidTo = AsOf.AddDays(validForDays);

        var split = HealthOps.Split(policy, category, 200m, 10m, insurable, AsOf);

        Assert.Equal((0m, 180m, false, reason), (split.PayerShare, split.PatientShare, split.IsCovered, split.ExclusionReason));
    }
}
