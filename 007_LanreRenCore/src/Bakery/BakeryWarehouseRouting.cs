/*
 * Works out which warehouses play the bakery's raw, finished, showroom and van roles, then checks
 * proposed stock movements against that map. Resolve builds a BakeryWarehouseMap from a warehouse
 * list, and each Validate method takes that map and returns a VALIDATION failure when a source or
 * target breaks a role rule. A role missing from the map switches off the checks that depend on
 * it.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Inventory;

namespace LanreRen.Core.Bakery;

public sealed record BakeryWarehouseMap(
    Guid? RawWarehouseId, string? RawWarehouseCode,
    Guid? FinishedWarehouseId, string? FinishedWarehouseCode,
    Guid? ShowroomWarehouseId, string? ShowroomWarehouseCode,
    IReadOnlyList<(Guid Id, string Code)> VanWarehouses);

public static class BakeryWarehouseRouting
{
    public static BakeryWarehouseMap Resolve(IReadOnlyList<Warehouse> warehouses)
    {
        // Vans are set aside first so no role lookup below can pick one; this filter and the van
        // selection below match "Van" exactly, while FindKind ignores case.
        var list = warehouses.Where(w => w.WarehouseKind != "Van").ToList();
        var raw = FindKind(list, "Raw");
        // Prefers a "Finished" warehouse, then "Main", then the first remaining one whose kind is
        // neither "Showroom" nor "Raw"; with only a raw and a showroom warehouse, finished stays
        // null.
        var finished = FindKind(list, "Finished", "Main")
                       ?? list.FirstOrDefault(w => w.WarehouseKind != "Showroom" && w.WarehouseKind != "Raw");
        var showroom = FindKind(list, "Showroom");
        var vans = warehouses.Where(w => w.WarehouseKind == "Van").Select(w => (w.Id, w.Code)).ToList();
        return new BakeryWarehouseMap(raw?.Id, raw?.Code, finished?.Id, finished?.Code, showroom?.Id, showroom?.Code, vans);
    }

    public static Result ValidateProduction(Guid? sourceId, Guid? targetId, BakeryWarehouseMap map)
    {
        // With a source or target missing, production passes only when neither the raw nor the
        // finished role is mapped.
        if (sourceId is null || targetId is null)
        {
            if (map.RawWarehouseId is not null || map.FinishedWarehouseId is not null)
                return Result.Fail("VALIDATION", "Production requires raw source and finished target warehouses.");
            return Result.Ok();
        }

        if (sourceId == targetId)
            return Result.Fail("VALIDATION", "Raw and finished warehouses must differ.");

        if (map.RawWarehouseId is not null && sourceId != map.RawWarehouseId)
            return Result.Fail("VALIDATION", "Production must issue raw materials from the raw warehouse.");

        // For example, with finished F and showroom S, target F or S passes and any other target
        // fails; with no finished warehouse mapped, any target passes.
        var showroomTarget = map.ShowroomWarehouseId is not null && targetId == map.ShowroomWarehouseId;
        if (map.FinishedWarehouseId is not null && targetId != map.FinishedWarehouseId && !showroomTarget)
            return Result.Fail("VALIDATION", "Production must receive finished goods into the finished or showroom warehouse.");

        return Result.Ok();
    }

    public static Result ValidateVanLoad(Guid sourceId, BakeryWarehouseMap map)
    {
        if (map.FinishedWarehouseId is not null && sourceId != map.FinishedWarehouseId)
            return Result.Fail("VALIDATION", "Van loading must source from the finished-goods warehouse.");
        // Adds a check only when no finished warehouse is mapped, or when it is the raw one; in
        // that case any source except the raw warehouse passes.
        if (map.RawWarehouseId is not null && sourceId == map.RawWarehouseId)
            return Result.Fail("VALIDATION", "Cannot load a van directly from raw materials.");
        return Result.Ok();
    }

    public static Result ValidateVanReturn(Guid targetId, BakeryWarehouseMap map)
    {
        if (map.FinishedWarehouseId is not null && targetId != map.FinishedWarehouseId)
            return Result.Fail("VALIDATION", "Van returns must be received into the finished-goods warehouse.");
        return Result.Ok();
    }

    public static Result ValidateShowroomTransfer(Guid sourceId, Guid targetId, BakeryWarehouseMap map)
    {
        // Checked first, so equal ids fail even when neither role is mapped.
        if (sourceId == targetId)
            return Result.Fail("VALIDATION", "Showroom warehouse must differ from finished warehouse.");
        if (map.FinishedWarehouseId is not null && sourceId != map.FinishedWarehouseId)
            return Result.Fail("VALIDATION", "Showroom transfer must source from the finished-goods warehouse.");
        if (map.ShowroomWarehouseId is not null && targetId != map.ShowroomWarehouseId)
            return Result.Fail("VALIDATION", "Showroom transfer must target the showroom warehouse.");
        return Result.Ok();
    }

    /// <summary>
    /// Kinds are tried in the order given, so an earlier kind beats list position: if Main A comes
    /// before Finished B, asking for "Finished", "Main" returns B; null when nothing matches.
    /// </summary>
    internal static Warehouse? FindKind(IEnumerable<Warehouse> list, params string[] kinds)
    {
        foreach (var kind in kinds)
        {
            var found = list.FirstOrDefault(w => string.Equals(w.WarehouseKind, kind, StringComparison.OrdinalIgnoreCase));
            if (found is not null) return found;
        }
        return null;
    }
}
