/*
 * Totals a vehicle's purchase and landed costs, returning 0 when none of the four amounts is
 * positive; otherwise it returns the plain sum, e.g. 10,000 + 500 + 0 + 0 = 10,500.
 */
namespace LanreRen.Core.Automotive;

public static class AutomotiveCostOps
{
    public static decimal EffectiveLandedCost(AutomotiveVehicle vehicle)
    {
        if (vehicle.PurchaseCost <= 0m && vehicle.LandedTransportCost <= 0m && vehicle.LandedCustomsCost <= 0m && vehicle.LandedReconCost <= 0m)
            return 0m;

        return vehicle.PurchaseCost
               + vehicle.LandedTransportCost
               + vehicle.LandedCustomsCost
               + vehicle.LandedReconCost;
    }
}
