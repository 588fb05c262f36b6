/*
 * Works out where a production order's output should go and who it is for. Resolve normalises the
 * demand source and lets a linked sales order override both party and source. It then checks what
 * that source needs and picks a target warehouse from the request or the warehouse map. Label
 * builds display text from the same normalised source, so both methods treat raw input the same
 * way.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Commercial;

namespace LanreRen.Core.Bakery;

public sealed record ProductionDemandContext(
    string DemandSource,
    Guid? PartyId,
    Guid? SourceOrderId,
    Guid TargetWarehouseId);

public static class BakeryProductionDemand
{
    public static Result<ProductionDemandContext> Resolve(
        string demandSource,
        Guid? partyId,
        Guid? sourceOrderId,
        Guid? requestedTargetWarehouseId,
        BakeryWarehouseMap map,
        CommercialOrder? linkedOrder = null)
    {
        var normalized = NormalizeSource(demandSource);

        // A linked order replaces the given partyId and forces the source to Customer, whatever
        // demandSource said. The caller must pass the order whose Id matches.
        if (sourceOrderId.HasValue)
        {
            if (linkedOrder is null || linkedOrder.Id != sourceOrderId.Value)
            {
                return Result.Fail<ProductionDemandContext>("VALIDATION", "Sales order not found for production link.");
            }

            if (!string.Equals(linkedOrder.Direction, "Sales", StringComparison.OrdinalIgnoreCase))
            {
                return Result.Fail<ProductionDemandContext>("VALIDATION", "Only sales orders can be linked to production.");
            }

            partyId = linkedOrder.PartyId;
            normalized = "Customer";
        }

        // This check runs after the override, so a sales order with a party always satisfies it.
        if (normalized == "Customer" && !partyId.HasValue)
        {
            return Result.Fail<ProductionDemandContext>("VALIDATION", "Customer production requires a client or sales order.");
        }

        if (normalized == "Showroom" && map.ShowroomWarehouseId is null)
        {
            return Result.Fail<ProductionDemandContext>("VALIDATION", "Showroom warehouse is not configured.");
        }

        // An explicit warehouse always wins. Otherwise Showroom uses the showroom warehouse, and
        // Customer and Stock both use the finished warehouse. For example, Stock with no request
        // and a map finished id F gives F.
        Guid? target = normalized switch
        {
            "Showroom" => requestedTargetWarehouseId ?? map.ShowroomWarehouseId,
            "Customer" => requestedTargetWarehouseId ?? map.FinishedWarehouseId,
            _ => requestedTargetWarehouseId ?? map.FinishedWarehouseId
        };

        // Guid.Empty is treated the same as a missing warehouse.
        if (!target.HasValue || target == Guid.Empty)
        {
            return Result.Fail<ProductionDemandContext>("VALIDATION", "Target warehouse could not be resolved.");
        }

        return Result.Ok(new ProductionDemandContext(
            normalized,
            partyId,
            sourceOrderId,
            target.Value));
    }

    /// <summary>
    /// Picks one fixed display text for each normalised source. Customer text uses a dash when
    /// partyName is null and appends the order number only when it is not blank.
    /// </summary>
    public static string Label(string demandSource, string? partyName, string? orderNumber)
    {
        return NormalizeSource(demandSource) switch
        {
            "Customer" when !string.IsNullOrWhiteSpace(orderNumber) => $"عميل · {partyName ?? "—"} · {orderNumber}",
            "Customer" => $"عميل · {partyName ?? "—"}",
            "Showroom" => "معرض البيع",
            _ => "مخزون عام"
        };
    }

    /// <summary>
    /// Matching is trimmed and case-insensitive, and anything else falls back to Stock. " customer
    /// " gives Customer, while "Wholesale" or null gives Stock.
    /// </summary>
    private static string NormalizeSource(string? demandSource)
    {
        if (string.IsNullOrWhiteSpace(demandSource))
        {
            return "Stock";
        }

        var trimmed = demandSource.Trim();
        if (trimmed.Equals("Customer", StringComparison.OrdinalIgnoreCase))
        {
            return "Customer";
        }

        if (trimmed.Equals("Showroom", StringComparison.OrdinalIgnoreCase))
        {
            return "Showroom";
        }

        return "Stock";
    }
}
