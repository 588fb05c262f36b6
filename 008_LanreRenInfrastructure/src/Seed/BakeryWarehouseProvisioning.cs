/*
 * Normalises a company's tracked warehouse rows into bakery kinds and adds any that are missing.
 * Blank or "Main" kinds are first remapped from the warehouse code. Raw, Finished and Showroom are
 * then each checked; a missing Showroom is filled by reassigning a POS warehouse when one exists.
 * One save at the end commits both the edits and the new rows.
 */
using Microsoft.EntityFrameworkCore;
using LanreRen.Core.Inventory;
using LanreRen.Infrastructure.Persistence;

namespace LanreRen.Infrastructure.Seed;

public static class BakeryWarehouseProvisioning
{
    public static async Task EnsureWarehouseKindsAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        CancellationToken ct)
    {
        var warehouses = await db.Warehouses
            .Where(w => w.CompanyId == request.CompanyId)
            .ToListAsync(ct);
        // A company with no warehouses at all is left untouched and gets nothing created.
        if (warehouses.Count == 0) return;

        foreach (var warehouse in warehouses)
        {
            // Van warehouses keep their kind whatever their code.
            if (warehouse.WarehouseKind == "Van") continue;
            // Only blank or "Main" kinds are remapped. For example, code "fg" with kind "Main"
            // becomes "Finished", while code "X1" with a null kind becomes "Main".
            if (string.IsNullOrWhiteSpace(warehouse.WarehouseKind) || warehouse.WarehouseKind == "Main")
                warehouse.WarehouseKind = warehouse.Code.ToUpperInvariant() switch
                {
                    "MAIN" or "FG" => "Finished",
                    "POS" or "SHOW" => "Showroom",
                    "RM" => "Raw",
                    _ => warehouse.WarehouseKind ?? "Main"
                };
        }

        // These checks read the list after the remap, so a warehouse just mapped to Raw counts
        // here; rows added below are not in the list.
        if (!warehouses.Any(w => w.WarehouseKind == "Raw"))
        {
            db.Warehouses.Add(new Warehouse
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Code = "RM",
                Name = "مخزن الخامات",
                WarehouseKind = "Raw"
            });
        }

        // A remaining "Main" kind counts as finished goods, so no FG row is added beside it.
        if (!warehouses.Any(w => w.WarehouseKind == "Finished" || w.WarehouseKind == "Main"))
        {
            db.Warehouses.Add(new Warehouse
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Code = "FG",
                Name = "منتج تام",
                WarehouseKind = "Finished"
            });
        }

        if (!warehouses.Any(w => w.WarehouseKind == "Showroom"))
        {
            // A POS warehouse gets here only if the loop left its kind alone, that is, the kind
            // was neither blank nor Main (a Van, for example). It is then reassigned instead of a
            // SHOW row being added.
            var pos = warehouses.FirstOrDefault(w => w.Code.Equals("POS", StringComparison.OrdinalIgnoreCase));
            if (pos is not null)
            {
                pos.WarehouseKind = "Showroom";
                pos.Name = string.IsNullOrWhiteSpace(pos.Name) ? "معرض البيع" : pos.Name;
            }
            else
            {
                db.Warehouses.Add(new Warehouse
                {
                    Id = Guid.NewGuid(),
                    TenantId = request.TenantId,
                    CompanyId = request.CompanyId,
                    BranchId = request.BranchId,
                    Code = "SHOW",
                    Name = "معرض البيع",
                    WarehouseKind = "Showroom"
                });
            }
        }

        await db.SaveChangesAsync(ct);
    }
}
