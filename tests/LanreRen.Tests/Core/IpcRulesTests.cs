/*
 * Tests IpcRules.BuildTotals, which computes a payment certificate's retention, advance recovery
 * and net from contract terms, and IpcDeductionRules.ApplyNet for certificate deductions.
 */
using LanreRen.Core.Masters;

namespace LanreRen.Tests.Core;

public class IpcRulesTests
{
    [Theory]
    [InlineData("Interim", 100, 0, 50, 100, 850)]
    [InlineData("interim", 900, 0, 50, 500, 450)]
    [InlineData("Advance", 0, 0, 0, 0, 1000)]
    [InlineData("RetentionRelease", 0, 300, 0, 0, 300)]
    public void BuildTotals_holds_retention_recovers_the_advance_within_its_amount_and_pays_the_net(
        string type, double advanceRecovered, double released, double retentionHeld, double advance, double net)
    {
        // 5% retention on 1000 of work this period is 50, and the advance of 500 bounds what can
        // be recovered.
        var terms = new IpcContractTerms(ContractValue: 10000m, RetentionPercent: 5m, AdvanceAmount: 500m);

        // Interim: 1000 − 50 − 100 = 850. A 900 recovery is capped at 500, giving 450, and
        // lowercase "interim" is accepted. An Advance certificate holds and recovers nothing, so
        // its net is 1000. A RetentionRelease pays the 300 released.
        var totals = IpcRules.BuildTotals(terms, type, previousCertified: 2000m, thisPeriodWork: 1000m,
            (decimal)advanceRecovered, (decimal)released, progressPercent: 30m);

        Assert.Equal((decimal)retentionHeld, totals.RetentionHeld);
        Assert.Equal((decimal)advance, totals.AdvanceRecovered);
        Assert.Equal((decimal)net, totals.NetPayable);
        // The same in every row: cumulative 2000 + 1000, a retention balance of 5% of 3000, and
        // 10000 − 3000 remaining.
        Assert.Equal(3000m, totals.CumulativeWork);
        Assert.Equal(150m, totals.RetentionBalance);
        Assert.Equal(7000m, totals.RemainingContract);
    }

    [Fact]
    public void ApplyNet_takes_itemized_deductions_off_after_tax_in_place_of_the_legacy_amount()
    {
        var cert = new ProjectProgressCertificate
        {
            GrossPayable = 1000m,
            TaxPercent = 15m,
            OtherDeductions = 50m,
            Deductions = [new() { Amount = 120m }, new() { Amount = 80m }],
        };

        // 1000 plus 15% tax is 1150, less the itemized 120 + 80, giving 950; OtherDeductions is
        // ignored while items exist. With no items, 1150 − 50 = 1100.
        IpcDeductionRules.ApplyNet(cert);
        Assert.Equal(150m, cert.TaxAmount);
        Assert.Equal(950m, cert.NetPayable);

        cert.Deductions.Clear();
        IpcDeductionRules.ApplyNet(cert);
        Assert.Equal(1100m, cert.NetPayable);
    }
}
