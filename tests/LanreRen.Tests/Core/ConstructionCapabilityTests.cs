/*
 * Checks how construction tab labels route to desk resources and which screens each sector
 * requires, calling the static resolvers directly with literal inputs.
 */
using LanreRen.Core.Construction;

namespace LanreRen.Tests.Core;

public class ConstructionCapabilityTests
{
    [Fact]
    public void A_planning_tab_goes_to_schedule_activities_while_a_line_tab_stays_a_measurement()
    {
        // The first label maps to a named resource, and the second falls back to the sector
        // measurements resource.
        Assert.Equal("schedule-activities", ConstructionDeskRouting.ResolveResource("تخطيط وجدول"));
        Assert.Equal(ConstructionDeskRouting.SectorMeasurements, ConstructionDeskRouting.ResolveResource("خطوط الشبكة"));
    }

    [Fact]
    public void A_marine_sector_requires_the_sector_screen_and_a_buildings_sector_does_not()
    {
        Assert.Contains("CST-SECTOR", ConstructionPlatformCapability.RequiredScreensForSector("dredging"));
        Assert.DoesNotContain("CST-SECTOR", ConstructionPlatformCapability.RequiredScreensForSector("buildings"));
    }
}
