/*
 * Records a stocked vehicle's purchase receipt: supplier, cost, three landed cost parts, reference
 * and receipt time, and can optionally move the vehicle from InTransit to Available.
 * TotalLandedCost passes the sum on to AutomotiveCostOps.EffectiveLandedCost.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Automotive;

/// <summary>Updates landed cost and procurement metadata for a stocked vehicle before sale.</summary>
public static class AutomotivePurchaseOps
{
    public static Result ApplyPurchaseReceipt(
        AutomotiveVehicle vehicle,
        Guid? supplierPartyId,
        decimal purchaseCost,
        decimal landedTransport,
        decimal landedCustoms,
        decimal landedRecon,
        string? purchaseReference,
        DateTimeOffset receivedAt,
        bool markAvailable)
    {
        // All four amounts are checked before any field is written, so a failure leaves the
        // vehicle unchanged.
        if (purchaseCost < 0 || landedTransport < 0 || landedCustoms < 0 || landedRecon < 0)
            return Result.Fail("VALIDATION", "تكاليف الشراء لا يمكن أن تكون سالبة.");

        vehicle.SupplierPartyId = supplierPartyId;
        vehicle.PurchaseCost = purchaseCost;
        vehicle.LandedTransportCost = landedTransport;
        vehicle.LandedCustomsCost = landedCustoms;
        vehicle.LandedReconCost = landedRecon;
        // Blank references are stored as null, and other references are trimmed.
        vehicle.PurchaseReference = string.IsNullOrWhiteSpace(purchaseReference)
            ? null
            : purchaseReference.Trim();
        vehicle.PurchaseReceivedAt = receivedAt;

        // Status changes only from InTransit, compared case-insensitively; any other status is
        // kept even when markAvailable is true.
        if (markAvailable
            && string.Equals(vehicle.Status, "InTransit", StringComparison.OrdinalIgnoreCase))
        {
            vehicle.Status = "Available";
        }

        return Result.Ok();
    }

    public static decimal TotalLandedCost(AutomotiveVehicle vehicle)
        => AutomotiveCostOps.EffectiveLandedCost(vehicle);
}
