/*
 * Creates chart-of-accounts dimension values for employees, customers, suppliers, warehouses and
 * cost centers. Each public method picks a segment code and passes the record's code and name to
 * EnsureAsync. EnsureAsync writes a value only when the tenant has both a tenant and a company id,
 * there is an active segment definition with that code, and no value with the same normalized key
 * exists yet. CoaDimensionRegistry supplies the key normalization, the code width and the next
 * code. The new row is saved immediately.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Crm;
using LanreRen.Core.Inventory;
using LanreRen.Core.Masters;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Persistence;

/// <summary>تسجيل الموظفين والعملاء والموردين كقيم بُعد تلقائياً.</summary>
public static class CoaDimensionSyncDb
{
    public static Task EnsureEmployeeAsync(
        LanreRenDbContext db,
        TenantContext tenant,
        Employee employee,
        IClock clock,
        CancellationToken ct) =>
        EnsureAsync(db, tenant, "employee", employee.Code, employee.Name, clock, ct);

    public static Task EnsureCustomerAsync(
        LanreRenDbContext db,
        TenantContext tenant,
        Party party,
        IClock clock,
        CancellationToken ct)
    {
        // Parties that are not customers, or that have a blank code, are skipped without querying
        // the database.
        if (!party.IsCustomer || string.IsNullOrWhiteSpace(party.Code))
        {
            return Task.CompletedTask;
        }

        return EnsureAsync(db, tenant, "customer", party.Code, party.Name, clock, ct);
    }

    public static Task EnsureSupplierAsync(
        LanreRenDbContext db,
        TenantContext tenant,
        Party party,
        IClock clock,
        CancellationToken ct)
    {
        if (!party.IsSupplier || string.IsNullOrWhiteSpace(party.Code))
        {
            return Task.CompletedTask;
        }

        return EnsureAsync(db, tenant, "supplier", party.Code, party.Name, clock, ct);
    }

    public static Task EnsureWarehouseAsync(
        LanreRenDbContext db,
        TenantContext tenant,
        Warehouse warehouse,
        IClock clock,
        CancellationToken ct) =>
        EnsureAsync(db, tenant, "warehouse", warehouse.Code, warehouse.Name, clock, ct);

    public static Task EnsureDepartmentAsync(
        LanreRenDbContext db,
        TenantContext tenant,
        CostCenter costCenter,
        IClock clock,
        CancellationToken ct) =>
        EnsureAsync(db, tenant, "department", costCenter.Code, costCenter.Name, clock, ct);

    public static async Task EnsurePartyDimensionsAsync(
        LanreRenDbContext db,
        TenantContext tenant,
        Party party,
        IClock clock,
        CancellationToken ct)
    {
        // A party that is both customer and supplier gets two values, one in each segment. The
        // calls run one after another because they share the same DbContext.
        await EnsureCustomerAsync(db, tenant, party, clock, ct);
        await EnsureSupplierAsync(db, tenant, party, clock, ct);
    }

    private static async Task EnsureAsync(
        LanreRenDbContext db,
        TenantContext tenant,
        string segmentCode,
        string sourceKey,
        string name,
        IClock clock,
        CancellationToken ct)
    {
        // Nothing is written without both the tenant and company ids, or when the source key is
        // blank.
        if (!tenant.TenantId.HasValue || !tenant.CompanyId.HasValue || string.IsNullOrWhiteSpace(sourceKey))
        {
            return;
        }

        var segments = await db.CoaSegmentDefinitions.AsNoTracking()
            .Where(s => s.CompanyId == tenant.CompanyId.Value && s.Code == segmentCode && s.Status == "Active")
            .ToListAsync(ct);
        // Without an active definition for this segment code in the company, there is no segment
        // to place the value in, so the method returns.
        if (segments.Count == 0)
        {
            return;
        }

        // The same normalized key is used for the existence check and stored as SourceKey, so a
        // repeat call for the same record returns at this point.
        var key = CoaDimensionRegistry.Normalize(sourceKey);
        if (await db.CoaDimensionValues.AnyAsync(
                d => d.CompanyId == tenant.CompanyId.Value
                     && d.SegmentCode == segmentCode
                     && d.SourceKey == key,
                ct))
        {
            return;
        }

        var width = CoaDimensionRegistry.WidthOf(segments, segmentCode);
        var existing = await db.CoaDimensionValues
            .Where(d => d.CompanyId == tenant.CompanyId.Value && d.SegmentCode == segmentCode)
            .ToListAsync(ct);
        // NextCode receives every value already in this segment along with the segment width. If
        // it reports failure, the record gets no dimension value and no error is raised.
        var codeResult = CoaDimensionRegistry.NextCode(existing, width);
        if (!codeResult.IsSuccess)
        {
            return;
        }

        db.CoaDimensionValues.Add(new CoaDimensionValue
        {
            Id = Guid.NewGuid(),
            TenantId = tenant.TenantId.Value,
            CompanyId = tenant.CompanyId.Value,
            BranchId = tenant.BranchId,
            SegmentCode = segmentCode,
            SourceKey = key,
            Code = codeResult.Value,
            NameAr = name,
            Status = "Active",
            CreatedAt = clock.UtcNow,
        });

        // SaveChangesAsync also commits any other changes already tracked by db.
        await db.SaveChangesAsync(ct);
    }
}
