/*
 * Registers the read-only GET endpoints of the operating area, covering logistics, invoices,
 * inventory, CRM, audit and reference data, users, HR, finance, quality, pallets and containers,
 * tasks, auctions, maintenance, exhibitions and cash expenses. Every handler reads through the
 * request's AppDbContext with AsNoTracking and either returns a list or, on an id route, returns a
 * header record plus child rows that later queries load by foreign key. Several handlers first
 * take the tenant context from HttpContext and pass the root query through a DataScope helper with
 * company and branch selectors, then add their own filters. The others query their tables
 * directly. Nothing is written to the database, and handlers share no state with each other.
 */
using System.Security.Claims;
using LanreRen.Host.Middleware;
using LanreRen.Core.Accounting;
using LanreRen.Core.Admin;
using LanreRen.Core.Commercial;
using LanreRen.Core.Crm;
using LanreRen.Core.Identity;
using LanreRen.Core.Inventory;
using LanreRen.Core.Logistics;
using LanreRen.Core.Security;
using LanreRen.Core.Settings;
using LanreRen.Core.Tenancy;
using LanreRen.Core.Appraisal;
using LanreRen.Core.Auction;
using LanreRen.Core.Tasks;
using LanreRen.Core.Workflow;
using LanreRen.Core.Manufacturing;
using LanreRen.Core.Qa;
using LanreRen.Core.Cash;
using LanreRen.Core.Maintenance;
using LanreRen.Core.Shipping;
using LanreRen.Core.Exhibitions;
using LanreRen.Infrastructure.Persistence;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Host.Endpoints;

/// <summary>
/// Static so that MapOperatingEndpoints can be an extension method on IEndpointRouteBuilder.
/// </summary>
public static class OperatingEndpoints
{
    /// <summary>
    /// Returns the same builder it was given, so further mapping calls can chain after it. Routes
    /// mapped through group get the /api/operating prefix, the Operating tag and
    /// RequireAuthorization; the org chart is mapped on app itself.
    /// </summary>
    public static IEndpointRouteBuilder MapOperatingEndpoints(this IEndpointRouteBuilder app)
    {
        // Conventions set on this group reach every endpoint mapped through group below. An
        // endpoint mapped directly on app gets only what is chained onto that endpoint.
        var group = app.MapGroup("/api/operating").WithTags("Operating").RequireAuthorization();

        // ===== Logistics =====
        group.MapGet("/warehouses", async (AppDbContext db, CancellationToken ct) => await db.Warehouses.AsNoTracking().OrderByDescending(x => x.IsDefault).ThenBy(x => x.Name).ToListAsync(ct));

        // The warehouse is looked up in the query returned by DataScope.ApplyBranch, so an id that
        // is not in that query answers 404 exactly like an unknown id.
        group.MapGet("/warehouses/{id:guid}", async (Guid id, AppDbContext db, HttpContext http, CancellationToken ct) =>
        {
            var tenant = http.GetTenantContext();
            var x = await DataScope.ApplyBranch(db.Warehouses.AsNoTracking(), tenant, w => w.CompanyId, w => w.BranchId)
                .Where(w => w.Id == id)
                .Select(w => new { w.Id, w.TenantId, w.CompanyId, w.BranchId, w.Code, w.Name, w.Kind, w.IsDefault, w.IsTransitAllowed, w.AddressLine1, w.AddressLine2, w.City, w.StateOrRegion, w.PostalCode, w.CountryCode, w.PhoneNumber, w.ContactName, w.Email, w.Notes, w.Status, w.CreatedAt, w.UpdatedAt })
                .FirstOrDefaultAsync(ct);
            if (x is null) return Results.NotFound();

            // Zones and bins are queried only after the header check passed, and they are keyed by
            // the route id. Within bins the IsDefault tiebreak only orders bins that share the
            // same code.
            var zones = await db.WarehouseZones.AsNoTracking().Where(z => z.WarehouseId == id)
                .OrderBy(z => z.Code)
                .Select(z => new { z.Id, z.Code, z.Name, z.Aisle, z.Rack, z.Shelf, z.Bin, z.TemperatureControlled, z.Hazardous, z.IsActive })
                .ToListAsync(ct);
            var bins = await db.WarehouseBins.AsNoTracking().Where(b => b.WarehouseId == id)
                .OrderBy(b => b.Code)
                .ThenByDescending(b => b.IsDefault)
                .Select(b => new { b.Id, b.ZoneId, b.Code, b.Name, b.Position, b.IsBlocked, b.IsDefault, b.Capacity, b.IsActive })
                .ToListAsync(ct);

            // The response nests the projected header as warehouse next to the zones and bins
            // arrays.
            return Results.Ok(new { warehouse = x, zones, bins });
        });

        group.MapGet("/bins", async (AppDbContext db, HttpContext http, string? warehouseCode, CancellationToken ct) =>
        {
            var tenant = http.GetTenantContext();
            // The scoped warehouses are materialised first so that the code match and the id set
            // are built in memory, where == is an exact, case-sensitive comparison.
            var wh = await DataScope.ApplyBranch(db.Warehouses.AsNoTracking(), tenant, w => w.CompanyId, w => w.BranchId)
                .Select(w => new { w.Id, w.Code, w.Name })
                .ToListAsync(ct);
            // A blank or whitespace code selects every scoped warehouse. A code that matches none
            // gives an empty set, and the bin query then returns an empty list rather than 404.
            var whIds = string.IsNullOrWhiteSpace(warehouseCode)
                ? wh.Select(w => w.Id).ToHashSet()
                : wh.Where(w => w.Code == warehouseCode).Select(w => w.Id).ToHashSet();

            var query = db.WarehouseBins.AsNoTracking().AsQueryable();
            // Contains on the in-memory id set becomes a membership filter in the bin query, so
            // only bins of the selected warehouses come back, ordered by warehouse id and then bin
            // code.
            query = query.Where(z => whIds.Contains(z.WarehouseId));
            return Results.Ok(await query.OrderBy(z => z.WarehouseId).ThenBy(z => z.Code)
                .Select(z => new { z.Id, z.WarehouseId, z.ZoneId, z.Code, z.Name, z.Position, z.IsBlocked, z.IsDefault, z.Capacity, z.IsActive })
                .ToListAsync(ct));
        });

        // Carrier entities are returned in full, ordered by name.
        group.MapGet("/shipping/carriers", async (AppDbContext db, CancellationToken ct) => await db.ShippingCarriers.AsNoTracking().OrderBy(c => c.Name).ToListAsync(ct));

        // The inner Join drops any method whose CarrierId has no carrier row. The carrier code and
        // name are flattened onto each method, and TrackingUrlTemplate is renamed to tracking in
        // the JSON.
        group.MapGet("/shipping/methods", async (AppDbContext db, CancellationToken ct) =>
        {
            return await db.ShippingMethods.AsNoTracking()
                .Join(db.ShippingCarriers, m => m.CarrierId, c => c.Id, (m, c) => new { m, carrier = c })
                .OrderBy(x => x.m.Name)
                .Select(x => new
                {
                    x.m.Id,
                    x.m.CarrierId,
                    carrierCode = x.carrier.Code,
                    carrierName = x.carrier.Name,
                    x.m.Code,
                    x.m.Name,
                    x.m.TransportMode,
                    x.m.ServiceLevel,
                    x.m.IsDefault,
                    x.m.IsActive,
                    tracking = x.m.TrackingUrlTemplate
                })
                .ToListAsync(ct);
        });

        group.MapGet("/shipments", async (AppDbContext db, HttpContext http, string? warehouseCode, string? status, CancellationToken ct) =>
        {
            var tenant = http.GetTenantContext();
            // Later filters compose onto this scoped query and run as one database query when
            // ToListAsync is reached.
            var q = DataScope.ApplyBranch(db.Shipments.AsNoTracking(), tenant, x => x.CompanyId, x => x.BranchId);
            
            if (!string.IsNullOrWhiteSpace(warehouseCode))
            {
                // fetch matching warehouse codes in memory to avoid LINQ-to-SQL cross-provider parsing issues
                var allowedCodes = await DataScope.ApplyBranch(db.Warehouses.AsNoTracking(), tenant, w => w.CompanyId, w => w.BranchId)
                    .Select(w => w.Code)
                    .ToListAsync(ct);
                // This check ignores case, so a caller's "wh1" passes for a stored "WH1", but the
                // filter below then compares the caller's exact text with database equality. A
                // code outside the list turns the query into Where(false), which yields an empty
                // list.
                if (!allowedCodes.Contains(warehouseCode, StringComparer.OrdinalIgnoreCase)) 
                    q = q.Where(x => false);
                else
                    q = q.Where(s => s.WarehouseCode == warehouseCode);
            }

            // Status is an exact match and is skipped when blank, the same rule as the warehouse
            // code.
            if (!string.IsNullOrWhiteSpace(status)) q = q.Where(x => x.Status == status);
            // Newest shipments come first, and the projection names every returned column
            // explicitly.
            return Results.Ok(await q.OrderByDescending(x => x.CreatedAt)
                .Select(x => new
                {
                    x.Id,
                    x.TenantId,
                    x.CompanyId,
                    x.BranchId,
                    x.CarrierId,
                    x.ShippingMethodId,
                    x.Number,
                    x.WarehouseCode,
                    x.DestinationCountry,
                    x.DestinationCity,
                    x.ReceiverName,
                    x.ReceiverPhone,
                    x.ReceiverEmail,
                    x.DeliveryAddress1,
                    x.DeliveryAddress2,
                    x.ScheduledShipDate,
                    x.TrackingCode,
                    x.Remarks,
                    x.Status,
                    x.CreatedAt,
                    x.UpdatedAt
                })
                .ToListAsync(ct));
        });

        group.MapGet("/shipments/{id:guid}", async (Guid id, AppDbContext db, HttpContext http, CancellationToken ct) =>
        {
            var tenant = http.GetTenantContext();
            // The codes of the scoped warehouses are loaded first and are used as a second
            // condition on the shipment.
            var allowedCodes = await DataScope.ApplyBranch(db.Warehouses.AsNoTracking(), tenant, w => w.CompanyId, w => w.BranchId).Select(w => w.Code).ToListAsync(ct);
            // A shipment must pass ApplyBranch and also carry a WarehouseCode from that list. An
            // existing shipment whose warehouse code is not in the list still answers 404.
            var x = await DataScope.ApplyBranch(db.Shipments.AsNoTracking(), tenant, s => s.CompanyId, s => s.BranchId)
                .Where(s => s.Id == id && allowedCodes.Any(c => c == s.WarehouseCode))
                .Select(s => new
                {
                    s.Id,
                    s.TenantId,
                    s.CompanyId,
                    s.BranchId,
                    s.CarrierId,
                    s.ShippingMethodId,
                    s.Number,
                    s.WarehouseCode,
                    s.DestinationCountry,
                    s.DestinationCity,
                    s.ReceiverName,
                    s.ReceiverPhone,
                    s.ReceiverEmail,
                    s.DeliveryAddress1,
                    s.DeliveryAddress2,
                    s.ScheduledShipDate,
                    s.TrackingCode,
                    s.Remarks,
                    s.Status,
                    s.CreatedAt,
                    s.UpdatedAt
                })
                .FirstOrDefaultAsync(ct);
            if (x is null) return Results.NotFound();

            // Children are loaded only for a found shipment: lines by creation time, packages by
            // package code, and events newest first, which are returned under the key timeline.
            var lines = await db.ShipmentLines.AsNoTracking().Where(line => line.ShipmentId == id).OrderBy(line => line.CreatedAt).ToListAsync(ct);
            var packages = await db.ShipmentPackages.AsNoTracking().Where(pk => pk.ShipmentId == id).OrderBy(pk => pk.PackageCode).ToListAsync(ct);
            var events = await db.ShipmentEvents.AsNoTracking().Where(ev => ev.ShipmentId == id).OrderByDescending(ev => ev.Occurred).ToListAsync(ct);

            return Results.Ok(new { shipment = x, lines, packages, timeline = events });
        });

        // ===== Commercial =====
        group.MapGet("/commercial/invoices", (AppDbContext db, HttpContext http, CancellationToken ct) =>
        {
            // This handler runs synchronously with ToList and scopes through DataScope.Apply
            // rather than ApplyBranch.
            var tenant = http.GetTenantContext();
            var q = DataScope.Apply(db.Invoices.AsNoTracking(), tenant, x => x.CompanyId, x => x.BranchId)
                .OrderByDescending(x => x.InvoiceDate);
            // Balance is computed in the projection as Total minus AmountPaid. For example, a
            // total of 1000 with 250 paid gives 750, and an overpaid invoice gives a negative
            // balance.
            return Results.Ok(q.Select(x => new
            {
                x.Id, x.Number, x.CustomerName, x.InvoiceDate, x.Status, x.Total, x.AmountPaid, Balance = x.Total - x.AmountPaid, x.TenantId, x.CompanyId
            }).ToList());
        });

        group.MapGet("/commercial/invoices/{id:guid}", (Guid id, AppDbContext db, HttpContext http, CancellationToken ct) =>
        {
            var tenant = http.GetTenantContext();
            // The full invoice entity is returned, but only if it is found in the query that
            // DataScope.Apply returns.
            var inv = DataScope.Apply(db.Invoices.AsNoTracking(), tenant, x => x.CompanyId, x => x.BranchId)
                .FirstOrDefault(x => x.Id == id);
            if (inv == null) return Results.NotFound();

            // Lines follow SortOrder and schedules follow SeqNo. Both load only after the header
            // was found.
            var lines = db.InvoiceLines.AsNoTracking().Where(l => l.InvoiceId == id).OrderBy(l => l.SortOrder).ToList();
            var schedules = db.InvoiceSchedules.AsNoTracking().Where(s => s.InvoiceId == id).OrderBy(s => s.SeqNo).ToList();

            return Results.Ok(new { invoice = inv, lines, schedules });
        });

        // ===== Inventory =====
        group.MapGet("/inventory/lots", (AppDbContext db, string? warehouseCode, string? status, CancellationToken ct) =>
        {
            var query = db.InventoryLots.AsNoTracking().AsQueryable();
            // Both filters are exact matches and are skipped when the value is blank or
            // whitespace.
            if (!string.IsNullOrWhiteSpace(warehouseCode)) query = query.Where(l => l.WarehouseCode == warehouseCode);
            if (!string.IsNullOrWhiteSpace(status)) query = query.Where(l => l.Status == status);
            // The sort key falls back to CreatedAt when ReceiptDate is null. A lot received at T2
            // and an unreceived lot created at T3, with T3 later, therefore list the unreceived
            // lot first.
            return Results.Ok(query.OrderByDescending(l => l.ReceiptDate ?? l.CreatedAt).Select(l => new {
                l.Id, l.LotNo, l.SupplierLotNo, l.ItemCode, l.ExpiryDate, l.ReceiptDate,
                l.InitialQty, l.SupplierCode, l.WarehouseCode, l.Status, l.UnitCost
            }).ToList());
        });

        group.MapGet("/inventory/lots/{id:guid}", (Guid id, AppDbContext db) =>
        {
            // Returns the whole lot entity by id, with no DataScope step.
            var lot = db.InventoryLots.AsNoTracking().FirstOrDefault(l => l.Id == id);
            return lot is null ? Results.NotFound() : Results.Ok(lot);
        });

        group.MapGet("/inventory/serial-numbers", (AppDbContext db, string? warehouseCode, string? status, CancellationToken ct) =>
        {
            var query = db.SerialNumbers.AsNoTracking().AsQueryable();
            if (!string.IsNullOrWhiteSpace(warehouseCode)) query = query.Where(s => s.WarehouseCode == warehouseCode);
            if (!string.IsNullOrWhiteSpace(status)) query = query.Where(s => s.Status == status);
            // Serial numbers are listed newest first, with the zone and bin location fields
            // included.
            return Results.Ok(query.OrderByDescending(s => s.CreatedAt).Select(s => new {
                s.Id, s.SerialNo, s.ItemCode, s.LotNo, s.WarehouseCode,
                s.WarehouseZone, s.WarehouseBin, s.Status, s.Condition
            }).ToList());
        });

        group.MapGet("/inventory/serial-numbers/{id:guid}", (Guid id, AppDbContext db) =>
        {
            // Returns the whole serial-number entity, or 404 when the id is unknown.
            var sn = db.SerialNumbers.AsNoTracking().FirstOrDefault(s => s.Id == id);
            return sn is null ? Results.NotFound() : Results.Ok(sn);
        });

        group.MapGet("/inventory/attributes", (AppDbContext db, string? itemCode, CancellationToken ct) =>
        {
            var query = db.AttributeValues.AsNoTracking().AsQueryable();
            if (!string.IsNullOrWhiteSpace(itemCode)) query = query.Where(a => a.ItemCode == itemCode);
            // Rows are ordered by group and attribute code. SortOrder is returned for the client
            // but plays no part in this ordering.
            return Results.Ok(query.OrderBy(a => a.GroupCode).ThenBy(a => a.AttributeCode)
                .Select(a => new { a.Id, a.ItemCode, a.GroupCode, a.AttributeCode, a.Value, a.SortOrder, a.IsActive })
                .ToList());
        });

        group.MapGet("/inventory/counts", (AppDbContext db, HttpContext http, string? warehouseCode, string? status, CancellationToken ct) =>
        {
            var tenant = http.GetTenantContext();
            // The ordering is applied before the filters. EF composes the later Where calls into
            // the same query, so the order still holds. AsQueryable widens the type so that q can
            // be reassigned with Where.
            var q = DataScope.ApplyBranch(db.InventoryCounts.AsNoTracking(), tenant, x => x.CompanyId, x => x.BranchId)
                .OrderByDescending(x => x.PlannedDate)
                .AsQueryable();

            if (!string.IsNullOrWhiteSpace(warehouseCode)) q = q.Where(x => x.WarehouseCode == warehouseCode);
            if (!string.IsNullOrWhiteSpace(status)) q = q.Where(x => x.Status == status);

            // AdjustmentDocId is emitted under an explicit camelCase key, and the rest keep their
            // property names.
            return Results.Ok(q.Select(x => new
            {
                x.Id,
                x.Number,
                x.WarehouseCode,
                x.PlannedDate,
                x.CountedDate,
                x.FreezeToken,
                x.Description,
                x.Status,
                adjustmentDocId = x.AdjustmentDocId,
                x.TenantId,
                x.CompanyId,
                x.CreatedAt
            }).ToList());
        });

        group.MapGet("/inventory/counts/{id:guid}", async (Guid id, AppDbContext db, HttpContext http, CancellationToken ct) =>
        {
            var tenant = http.GetTenantContext();
            // The count header is projected inside the scoped query. An id outside that query
            // answers 404 before any lines are read.
            var cnt = await DataScope.ApplyBranch(db.InventoryCounts.AsNoTracking(), tenant, x => x.CompanyId, x => x.BranchId)
                .Where(x => x.Id == id)
                .Select(x => new
                {
                    x.Id,
                    x.Number,
                    x.WarehouseCode,
                    x.PlannedDate,
                    x.CountedDate,
                    x.FreezeToken,
                    x.Description,
                    x.Status,
                    adjustmentDocId = x.AdjustmentDocId,
                    x.TenantId,
                    x.CompanyId,
                    x.CreatedAt
                })
                .FirstOrDefaultAsync(ct);
            if (cnt is null) return Results.NotFound();

            // Count lines are keyed by CountHeaderId and ordered by LineNo. Variance is returned
            // as stored, not recomputed from TheoryQty and CountedQty.
            var cntLines = await db.InventoryCountLines.AsNoTracking()
                .Where(l => l.CountHeaderId == id)
                .OrderBy(l => l.LineNo)
                .Select(l => new { l.Id, l.CountHeaderId, l.ItemCode, l.WarehouseCode, l.Lot, l.LotExpiry, l.SerialNo, l.TheoryQty, l.CountedQty, l.Variance, l.CountStatus, recountNeeded = l.RecountNeeded, remarks = l.Remarks, l.CreatedAt })
                .ToListAsync(ct);

            return Results.Ok(new { count = cnt, lines = cntLines });
        });

        // ===== CRM =====
        group.MapGet("/crm/parties", async (AppDbContext db, HttpContext http, string? q, string? kind, bool? isCustomer, bool? isSupplier, CancellationToken ct) =>
        {
            var tenant = http.GetTenantContext();
            // Parties are scoped through DataScope.ApplyBooks, a separate helper from the
            // ApplyBranch used for warehouses and shipments.
            var query = DataScope.ApplyBooks(db.Parties.AsNoTracking(), tenant, x => x.CompanyId, x => x.BranchId).AsQueryable();
            // These filters test only for null, unlike the blank checks elsewhere, so an empty q
            // or kind is still applied. q matches a substring of either Code or Name.
            if (q is not null) query = query.Where(p => p.Code.Contains(q) || p.Name.Contains(q));
            if (kind is not null) query = query.Where(p => p.Kind == kind);
            // The nullable bools make each flag three-way: true or false filters on it, and an
            // omitted value leaves it unfiltered.
            if (isCustomer is not null) query = query.Where(p => p.IsCustomer == isCustomer);
            if (isSupplier is not null) query = query.Where(p => p.IsSupplier == isSupplier);
            // The list is returned directly instead of through Results.Ok, and minimal APIs still
            // serialize it as a JSON 200 response.
            return await query.OrderBy(p => p.Name)
                .Select(p => new
                {
                    p.Id,
                    p.TenantId,
                    p.CompanyId,
                    p.Code,
                    p.Kind,
                    p.Name,
                    p.LocalName,
                    p.ShortName,
                    p.GivenName,
                    p.FamilyName,
                    p.Status,
                    p.TaxId,
                    p.IsCustomer,
                    p.IsSupplier,
                    p.Email,
                    p.Phone,
                    p.Mobile,
                    p.Website,
                    p.Currency,
                    p.PaymentTerms,
                    p.CreditLimit,
                    receivableAccountCode = p.ReceivableAccountCode,
                    payableAccountCode = p.PayableAccountCode,
                    p.Notes,
                    p.ActiveFrom,
                    p.ActiveTo,
                    p.PriceListCode,
                    p.SalesPerson,
                    p.TerritoryCode,
                    p.CustomerGroup,
                    p.Segment,
                    p.CreatedAt,
                    p.UpdatedAt
                })
                .ToListAsync(ct);
        });

        group.MapGet("/crm/parties/{id:guid}", async (Guid id, AppDbContext db, HttpContext http, CancellationToken ct) =>
        {
            var tenant = http.GetTenantContext();
            // The party projection matches the list endpoint's fields, but here the account codes
            // keep their PascalCase property names.
            var p = await DataScope.ApplyBooks(db.Parties.AsNoTracking(), tenant, x => x.CompanyId, x => x.BranchId)
                .Where(p => p.Id == id)
                .Select(p => new
                {
                    p.Id,
                    p.TenantId,
                    p.CompanyId,
                    p.Code,
                    p.Kind,
                    p.Name,
                    p.LocalName,
                    p.ShortName,
                    p.GivenName,
                    p.FamilyName,
                    p.Status,
                    p.TaxId,
                    p.IsCustomer,
                    p.IsSupplier,
                    p.Email,
                    p.Phone,
                    p.Mobile,
                    p.Website,
                    p.Currency,
                    p.PaymentTerms,
                    p.CreditLimit,
                    p.ReceivableAccountCode,
                    p.PayableAccountCode,
                    p.Notes,
                    p.ActiveFrom,
                    p.ActiveTo,
                    p.PriceListCode,
                    p.SalesPerson,
                    p.TerritoryCode,
                    p.CustomerGroup,
                    p.Segment,
                    p.CreatedAt,
                    p.UpdatedAt
                })
                .FirstOrDefaultAsync(ct);
            if (p is null) return Results.NotFound();

            // Invoices are linked by PartyId, newest first, in a compact projection that includes
            // Direction and State.
            var invoices = await db.Invoices.AsNoTracking().Where(x => x.PartyId == id).OrderByDescending(x => x.CreatedAt)
                .Select(x => new
                {
                    x.Id,
                    x.Number,
                    x.Direction,
                    x.State,
                    x.Total,
                    x.Currency,
                    x.InvoiceDate
                })
                .ToListAsync(ct);
            // Addresses are grouped by Kind, and contacts put the primary one first and then sort
            // by name.
            var addresses = await db.PartyAddresses.AsNoTracking().Where(a => a.PartyId == id).OrderBy(a => a.Kind).ToListAsync(ct);
            var contacts = await db.PartyContacts.AsNoTracking().Where(c => c.PartyId == id).OrderByDescending(c => c.IsPrimary).ThenBy(c => c.Name).ToListAsync(ct);
            // The audit trail matches Entity against nameof(Party), which is "Party", and RecordId
            // against the Guid's default string form, lowercase with hyphens. Entries stored in
            // any other format do not appear.
            var events = await db.AuditEntries.AsNoTracking().Where(a => a.Entity == nameof(Party) && a.RecordId == id.ToString()).OrderByDescending(a => a.Timestamp).ToListAsync(ct);

            return Results.Ok(new { party = p, invoices, addresses, contacts, timeline = events });
        });

        // ===== Security / Identity =====
        group.MapGet("/admin/audit", async (AppDbContext db, HttpContext http, string? q, string? entity, CancellationToken ct) =>
        {
            var tenant = http.GetTenantContext();
            // Audit entries go through DataScope.Apply with selectors that always return null for
            // company and branch.
            var query = DataScope.Apply(db.AuditEntries.AsNoTracking(), tenant, x => null, x => null)
                .OrderByDescending(x => x.Timestamp)
                .AsQueryable();

            if (!string.IsNullOrWhiteSpace(q))
            {
                // The term is wrapped in % for a substring LIKE on Entity or RecordId, so any % or
                // _ the caller types also acts as a wildcard.
                var like = $"%{q}%";
                query = query.Where(x =>
                    EF.Functions.Like(x.Entity, like) ||
                    EF.Functions.Like(x.RecordId, like));
            }

            if (!string.IsNullOrWhiteSpace(entity)) query = query.Where(x => x.Entity == entity);
            // Take(200) comes after the ordering and both filters, so the result is the 200 newest
            // matching entries.
            return Results.Ok(await query.Take(200).Select(x => new
            {
                x.Id,
                x.Entity,
                x.RecordId,
                x.Operation,
                x.Timestamp
            }).ToListAsync(ct));
        });

        group.MapGet("/admin/reference", async (AppDbContext db, string? groupCode, CancellationToken ct) =>
        {
            var query = db.ReferenceData.AsNoTracking().AsQueryable();
            if (!string.IsNullOrWhiteSpace(groupCode)) query = query.Where(x => x.GroupCode == groupCode);
            // Reference rows are ordered by group, then SortOrder, then Name, so that each group's
            // display order is stable.
            return Results.Ok(await query.OrderBy(x => x.GroupCode).ThenBy(x => x.SortOrder).ThenBy(x => x.Name)
                .Select(x => new { x.Id, x.GroupCode, x.Code, x.Name, x.Description, x.SortOrder, x.IsActive })
                .ToListAsync(ct));
        });

        // The projection limits output to identity and login-status columns, and every other user
        // column is left out.
        group.MapGet("/identity/users", async (AppDbContext db, CancellationToken ct) =>
            await db.Users.AsNoTracking().OrderBy(u => u.DisplayName).Select(u => new
            {
                u.Id,
                u.Username,
                u.DisplayName,
                u.Email,
                u.Status,
                u.IsLocked,
                u.LastLoginAt
            }).ToListAsync(ct));

        // ===== HR 인사 =====
        group.MapGet("/hr/employees", async (AppDbContext db, CancellationToken ct) =>
            Results.Ok(await db.Employees.AsNoTracking().OrderBy(e => e.Code).ToListAsync(ct)));

        // This handler does not stop when the employee is missing. The child queries still run,
        // and the response is 200 with employee set to null.
        group.MapGet("/hr/employees/{id:guid}", async (Guid id, AppDbContext db, CancellationToken ct) =>
        {
            var employee = await db.Employees.AsNoTracking().FirstOrDefaultAsync(e => e.Id == id, ct);
            var assignments = await db.EmployeeAssignments.AsNoTracking().Where(a => a.EmployeeId == id).OrderByDescending(a => a.EffectiveFrom).ToListAsync(ct);
            var leaveRequests = await db.LeaveRequests.AsNoTracking().Where(l => l.EmployeeId == id).OrderByDescending(l => l.StartDate).ToListAsync(ct);
            
            // The inner join keeps one row per allocation whose AllocatedAt equals the latest for
            // that asset. An asset allocated at T1 and then T2 appears once, via T2. An asset with
            // no allocation is left out. Two allocations sharing the latest time make the asset
            // appear twice.
            var assets = await (from a in db.EmployeeAssets where a.EmployeeId == id join p in db.AssetAllocations on a.Id equals p.AssetId let allocation = p.AllocatedAt where allocation == db.AssetAllocations.Where(x => x.AssetId == a.Id).Max(x => x.AllocatedAt) select a).AsNoTracking().ToListAsync(ct);

            // The conditional uses only the local employee, so it resolves to one string before
            // the query runs. Logs match when RelatedParty equals FullNameKo, or equals the fixed
            // literal when no employee was found.
            var timeline = await db.ActivityLogs.AsNoTracking().Where(a => a.RelatedParty == (employee != null ? employee.FullNameKo : "DUMMY_DOES_NOT_MATCH")).OrderByDescending(a => a.OccurredAt).ToListAsync(ct);

            return Results.Ok(new
            {
                employee,
                assignments,
                leaveRequests,
                assets,
                timeline
            });
        });

        app.MapGet("/api/operating/hr/org/chart", async (AppDbContext db) =>
        {
            // Departments, positions, current assignments and employees are each loaded in full,
            // with no cancellation token, and the tree is assembled in memory afterwards.
            var depts = await db.Departments.AsNoTracking()
                .ToListAsync();

            // The Level-descending order carries into each department's list, because the Where
            // below keeps the source order.
            var positions = await db.Positions.AsNoTracking()
                .OrderByDescending(p => p.Level)
                .ToListAsync();

            // Only assignments flagged IsCurrent can make a position occupied.
            var assignments = await db.EmployeeAssignments.AsNoTracking()
                .Where(a => a.IsCurrent)
                .Select(a => new { a.Id, a.EmployeeId, a.DepartmentId, a.PositionId })
                .ToListAsync();

            var allEmployees = await db.Employees.AsNoTracking()
                .Select(e => new { e.Id, e.Code, e.FullNameKo, e.EmployeeStatus, e.EmploymentType })
                .ToListAsync();

            var orgNodes = new List<object>();
            // The output has one node per department, in the order the database returned them.
            // Positions whose DepartmentId matches no loaded department never appear.
            foreach (var dept in depts)
            {
                var deptPositions = positions.Where(p => p.DepartmentId == dept.Id).ToList();
                var positionNodes = new List<object>();

                foreach (var pos in deptPositions)
                {
                    // Only the first current assignment for a position counts. Any other current
                    // assignment to the same position is ignored.
                    var holderAssign = assignments.FirstOrDefault(a => a.PositionId == pos.Id);
                    // A position is vacant when it has no current assignment, or when the assigned
                    // EmployeeId is not among the loaded employees. For example, an assignment
                    // pointing at a removed employee still yields isVacant true.
                    var holder = holderAssign != null ? allEmployees.FirstOrDefault(e => e.Id == holderAssign.EmployeeId) : null;

                    positionNodes.Add(new
                    {
                        positionId = pos.Id,
                        positionCode = pos.Code,
                        positionName = pos.Name,
                        level = pos.Level,
                        isVacant = holder == null,
                        holder = holder != null ? new { employeeId = holder.Id, code = holder.Code, name = holder.FullNameKo, status = holder.EmployeeStatus } : null
                    });
                }

                orgNodes.Add(new
                {
                    deptId = dept.Id,
                    deptCode = dept.Code,
                    deptName = dept.Name,
                    parentId = dept.ParentDepartmentId,
                    order = dept.SortOrder,
                    positions = positionNodes
                });
            }

            // The list is flat, and clients rebuild the hierarchy from parentId and order.
            return Results.Ok(orgNodes);
        }).WithTags("Operating");

        // ======================= FI 재무회계 EXPANSION =======================
        group.MapGet("/fi/bank-accounts", async (AppDbContext db) =>
        {
                // All accounts are returned by number, while transactions are the 50 most recent
                // by Date across every account together, not per account.
                var acc = await db.BankAccounts.AsNoTracking().OrderBy(a => a.AccountNumber).ToListAsync();
                var txs = await db.BankTransactions.AsNoTracking().OrderByDescending(t => t.Date).Take(50).ToListAsync();
                return Results.Ok(new { accounts = acc, transactions = txs });
        });
        // There is no null branch: whatever FirstOrDefaultAsync yields is handed to Results.Ok,
        // including nothing for an unknown id.
        group.MapGet("/fi/bank-accounts/{id:guid}", async (Guid id, AppDbContext db) => Results.Ok(await db.BankAccounts.AsNoTracking().Where(a => a.Id == id).FirstOrDefaultAsync()));


        // 2. Credit & Debit Notes
        group.MapGet("/fi/notes", async (AppDbContext db) => Results.Ok(await db.CreditDebitNotes.AsNoTracking().OrderByDescending(n => n.NoteDate).Take(50).ToListAsync()));
        // The lines query runs before the null check. A missing note still answers 404, and its
        // lines are discarded.
        group.MapGet("/fi/notes/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var n = await db.CreditDebitNotes.AsNoTracking().Where(n => n.Id == id).FirstOrDefaultAsync();
            var lines = await db.CreditDebitNoteLines.AsNoTracking().Where(l => l.NoteId == id).OrderBy(l => l.LineNo).ToListAsync();
            return n is not null ? Results.Ok(new { note = n, lines }) : Results.NotFound();
        });

        // 3. Fixed Assets
        group.MapGet("/fi/assets", async (AppDbContext db) => Results.Ok(await db.FixedAssets.AsNoTracking().OrderByDescending(a => a.AcquisitionDate).Take(100).ToListAsync()));
        // The depreciation schedule is ordered by PeriodYear and then PeriodMonth, so it reads
        // chronologically across year boundaries.
        group.MapGet("/fi/assets/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var a = await db.FixedAssets.AsNoTracking().Where(a => a.Id == id).FirstOrDefaultAsync();
            var deps = await db.AssetDepreciationSchedules.AsNoTracking().Where(d => d.AssetId == id).OrderBy(d => d.PeriodYear).ThenBy(d => d.PeriodMonth).ToListAsync();
            return a is not null ? Results.Ok(new { asset = a, depreciations = deps }) : Results.NotFound();
        });
        // The literal segment "summary" fails the {id:guid} constraint, so this route does not
        // collide with the asset detail route.
        group.MapGet("/fi/assets/summary", async (AppDbContext db) =>
        {
            // Count and the two sums are three separate database round trips over the whole
            // FixedAssets table, so a change between them can make the totals disagree.
            var assetCount = await db.FixedAssets.CountAsync();
            var netBook = await db.FixedAssets.SumAsync(a => a.NetBookValue);
            var totalAcq = await db.FixedAssets.SumAsync(a => a.AcquisitionCost);
            return Results.Ok(new { totalAssets = assetCount, totalNetBookValue = netBook, totalAcquisitionCost = totalAcq });
        });

        // ======================= DM APPRAISAL & QUALITY =======================
        group.MapGet("/qa/appraisals", async (AppDbContext db) => Results.Ok(await db.ItemAppraisals.AsNoTracking().OrderByDescending(a => a.AppraisalDate).Take(100).ToListAsync()));
        // Answers are ordered by GroupCode and then LineNo, which keeps each question group
        // together.
        group.MapGet("/qa/appraisals/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var a = await db.ItemAppraisals.AsNoTracking().Where(a => a.Id == id).FirstOrDefaultAsync();
            var ans = await db.AppraisalAnswers.AsNoTracking().Where(a => a.AppraisalId == id).OrderBy(a => a.GroupCode).ThenBy(a => a.LineNo).ToListAsync();
            return a is not null ? Results.Ok(new { appraisal = a, answers = ans }) : Results.NotFound();
        });
        // Guidelines are returned in full, ordered by Category and then ItemCode.
        group.MapGet("/qa/grading-guidelines", async (AppDbContext db) => Results.Ok(await db.GradingGuidelines.AsNoTracking().OrderBy(g => g.Category).ThenBy(g => g.ItemCode).ToListAsync()));

        // Only the 100 most recent inspections by InspectionDate are returned.
        group.MapGet("/qa/inspections", async (AppDbContext db) => Results.Ok(await db.QualityInspections.AsNoTracking().OrderByDescending(i => i.InspectionDate).Take(100).ToListAsync()));
        // Inspection points are ordered by LineNo. They are loaded even when the inspection is
        // missing, in which case 404 is returned.
        group.MapGet("/qa/inspections/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var i = await db.QualityInspections.AsNoTracking().Where(i => i.Id == id).FirstOrDefaultAsync();
            var points = await db.InspectionPoints.AsNoTracking().Where(p => p.InspectionId == id).OrderBy(p => p.LineNo).ToListAsync();
            return i is not null ? Results.Ok(new { inspection = i, points }) : Results.NotFound();
        });

        // Both lists are capped at 100. Corrective actions sort by DueDate descending, so the
        // latest deadlines come first.
        group.MapGet("/qa/nonconformities", async (AppDbContext db) => Results.Ok(await db.NonConformityReports.AsNoTracking().OrderByDescending(n => n.ReportedAt).Take(100).ToListAsync()));
        group.MapGet("/qa/capas", async (AppDbContext db) => Results.Ok(await db.CorrectiveActions.AsNoTracking().OrderByDescending(c => c.DueDate).Take(100).ToListAsync()));

        // COMMERCIAL MT ENDPOINTS
        group.MapGet("/mt/pallets", async (AppDbContext db) => Results.Ok(await db.MtPallets.AsNoTracking().OrderBy(p => p.CreatedAt).ToListAsync()));
        // The pallet header and its lines are fetched by id. A missing pallet gives 404 even if
        // stray lines exist.
        group.MapGet("/mt/pallets/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var p = await db.MtPallets.AsNoTracking().Where(x => x.Id == id).FirstOrDefaultAsync();
            var lines = await db.MtPalletLines.AsNoTracking().Where(x => x.PalletId == id).OrderBy(x => x.LineNo).ToListAsync();
            return p is not null ? Results.Ok(new { pallet = p, lines }) : Results.NotFound();
        });

        group.MapGet("/mt/containers", async (AppDbContext db) => Results.Ok(await db.MtContainers.AsNoTracking().OrderByDescending(c => c.CreatedAt).ToListAsync()));
        // The container detail follows the same pattern: lines are keyed by ContainerId and
        // ordered by LineNo.
        group.MapGet("/mt/containers/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var c = await db.MtContainers.AsNoTracking().Where(x => x.Id == id).FirstOrDefaultAsync();
            var lines = await db.MtContainerLines.AsNoTracking().Where(x => x.ContainerId == id).OrderBy(x => x.LineNo).ToListAsync();
            return c is not null ? Results.Ok(new { container = c, lines }) : Results.NotFound();
        });

        group.MapGet("/mt/shipping-plans", async (AppDbContext db) => Results.Ok(await db.MtShipPlans.AsNoTracking().OrderByDescending(s => s.CreatedAt).ToListAsync()));
        // Plan items are keyed by ShipPlanId and ordered by LineNo, and they are returned under
        // the key items.
        group.MapGet("/mt/shipping-plans/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var p = await db.MtShipPlans.AsNoTracking().Where(x => x.Id == id).FirstOrDefaultAsync();
            var items = await db.MtShipPlanItems.AsNoTracking().Where(x => x.ShipPlanId == id).OrderBy(x => x.LineNo).ToListAsync();
            return p is not null ? Results.Ok(new { plan = p, items }) : Results.NotFound();
        });

        // TASK MGMT ENDPOINTS
        group.MapGet("/tasks", async (AppDbContext db) => Results.Ok(await db.ProjectTasks.AsNoTracking().OrderByDescending(t => t.CreatedAt).ToListAsync()));

        // Comments follow LineNo and attachments follow CreatedAt. Both are loaded before the task
        // null check.
        group.MapGet("/tasks/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var t = await db.ProjectTasks.AsNoTracking().Where(x => x.Id == id).FirstOrDefaultAsync();
            var comments = await db.TaskComments.AsNoTracking().Where(c => c.TaskId == id).OrderBy(c => c.LineNo).ToListAsync();
            var attachments = await db.TaskAttachments.AsNoTracking().Where(a => a.TaskId == id).OrderBy(a => a.CreatedAt).ToListAsync();
            return t is not null ? Results.Ok(new { task = t, comments, attachments }) : Results.NotFound();
        });

        // Tasks with no ParentProjectId are treated as projects here. "projects" fails the guid
        // constraint, so this route does not reach the task detail route.
        group.MapGet("/tasks/projects", async (AppDbContext db) => Results.Ok(await db.ProjectTasks.AsNoTracking().Where(t => t.ParentProjectId == null).OrderBy(t => t.Subject).ToListAsync()));


        // AUCTION MGMT ENDPOINTS
        group.MapGet("/auction", async (AppDbContext db) => Results.Ok(await db.AuctionListings.AsNoTracking().OrderByDescending(a => a.Id).ToListAsync()));
        
        // Lots are ordered by LotNo and bidding rounds by SeatNo, and both are keyed by the
        // listing id.
        group.MapGet("/auction/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var l = await db.AuctionListings.AsNoTracking().Where(x => x.Id == id).FirstOrDefaultAsync();
            var lots = await db.AuctionLots.AsNoTracking().Where(x => x.ListingId == id).OrderBy(x => x.LotNo).ToListAsync();
            var rounds = await db.BiddingRounds.AsNoTracking().Where(x => x.ListingId == id).OrderBy(x => x.SeatNo).ToListAsync();
            return l is not null ? Results.Ok(new { listing = l, lots, biddingRounds = rounds }) : Results.NotFound();
        });

        group.MapGet("/auction/lots/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var lot = await db.AuctionLots.AsNoTracking().Where(x => x.Id == id).FirstOrDefaultAsync();
            if (lot is null) return Results.NotFound();
            // A lot's bidding context is every round of its parent listing, found through the
            // lot's ListingId.
            var br = await db.BiddingRounds.AsNoTracking().Where(x => x.ListingId == lot.ListingId).ToListAsync();
            var brIds = br.Select(b => b.Id).ToList();
            // A bid qualifies when it belongs to one of those rounds and at least one of its lines
            // carries this lot's LotNo. With no rounds, brIds is empty and no bids return.
            var bids = await db.BidOrders.AsNoTracking().Where(b => brIds.Contains(b.RoundId) && b.Lines.Any(l => l.LotNo == lot.LotNo)).ToListAsync();
            return Results.Ok(new { lot, biddings = br, bids });
        });

        group.MapGet("/auction/invoices", async (AppDbContext db) => Results.Ok(await db.AuctionInvoices.AsNoTracking().OrderByDescending(i => i.Id).ToListAsync()));
        // Invoice lines are keyed by InvoiceId and ordered by LotNo.
        group.MapGet("/auction/invoices/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var inv = await db.AuctionInvoices.AsNoTracking().Where(x => x.Id == id).FirstOrDefaultAsync();
            var lines = await db.AuctionInvoiceLines.AsNoTracking().Where(x => x.InvoiceId == id).OrderBy(x => x.LotNo).ToListAsync();
            return inv is not null ? Results.Ok(new { invoice = inv, lines }) : Results.NotFound();
        });

        group.MapGet("/auction/customers", async (AppDbContext db) => Results.Ok(await db.AuctionCustomers.AsNoTracking().OrderBy(c => c.CustName).ToListAsync()));

        // Maintenance & Shipping endpoints
        group.MapGet("/maintenance/assets", async (AppDbContext db) => Results.Ok(await db.MaintAssets.AsNoTracking().ToListAsync()));
        group.MapGet("/maintenance/assets/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var a = await db.MaintAssets.AsNoTracking().FirstOrDefaultAsync(a => a.Id == id);
            return a is not null ? Results.Ok(a) : Results.NotFound();
        });

        // Returns per-record OEE factors computed in memory over every OeeRecords row.
        group.MapGet("/maintenance/mtbf-mttr", async (AppDbContext db) =>
        {
            var oees = await db.OeeRecords.AsNoTracking().ToListAsync();
            // Example: planned 480, run 400, down 40, ideal cycle 0.5, 700 total, 665 good gives
            // availability 360/480 = 0.75, performance 350/400 = 0.875, quality 0.95, and oeeRate
            // ≈ 0.6234. Zero planned or run minutes gives 0, and zero units gives quality 1.0.
            var calc = oees.Select(o => new {
                o.Id, o.EquipmentId, o.RecordDate, o.PlannedMinutes, o.RunTimeMinutes, o.DowntimeMinutes,
                o.SetupMinutes, o.IdealCycleTime, o.TotalUnits, o.GoodUnits, o.DefectUnits,
                availability = o.PlannedMinutes > 0 ? (double)(o.RunTimeMinutes - o.DowntimeMinutes) / o.PlannedMinutes : 0,
                performance = o.RunTimeMinutes > 0 ? (double)(o.IdealCycleTime * o.TotalUnits) / o.RunTimeMinutes : 0,
                quality = o.TotalUnits > 0 ? (double)o.GoodUnits / o.TotalUnits : 1.0,
                oeeRate = (o.PlannedMinutes > 0 ? (double)(o.RunTimeMinutes - o.DowntimeMinutes) / o.PlannedMinutes : 0) *
                          (o.RunTimeMinutes > 0 ? (double)(o.IdealCycleTime * o.TotalUnits) / o.RunTimeMinutes : 0) *
                          (o.TotalUnits > 0 ? (double)o.GoodUnits / o.TotalUnits : 1.0)
            });
            // The Select is lazy over the loaded list, so the factors are computed while the
            // response is serialized.
            return Results.Ok(calc);
        });

        group.MapGet("/maintenance/orders", async (AppDbContext db) => Results.Ok(await db.MaintWorkOrders.AsNoTracking().OrderByDescending(o => o.PlannedStart).ToListAsync()));
        // Labor logs and material issues are keyed by WorkOrderId and come back unordered. A
        // missing order answers 404.
        group.MapGet("/maintenance/orders/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var o = await db.MaintWorkOrders.AsNoTracking().FirstOrDefaultAsync(o => o.Id == id);
            var labor = await db.MaintLaborLogs.AsNoTracking().Where(l => l.WorkOrderId == id).ToListAsync();
            var mats = await db.MaintMaterialIssues.AsNoTracking().Where(m => m.WorkOrderId == id).ToListAsync();
            return o is not null ? Results.Ok(new { order = o, laborLogs = labor, materialIssues = mats }) : Results.NotFound();
        });
        
        // Returns every bill of lading, newest IssueDate first, with no paging.
        group.MapGet("/shipping/legacy/bols", async (AppDbContext db) =>
        {
            var bols = await db.BillOfLadings.AsNoTracking().OrderByDescending(b => b.IssueDate).ToListAsync();
            return Results.Ok(bols);
        });


        group.MapGet("/exhibitions", async (AppDbContext db) => Results.Ok(await db.Exhibitions.AsNoTracking().ToListAsync()));
        // This route always answers 200. The two awaits run one after the other, and exhibition is
        // null for an unknown id while participants are still queried.
        group.MapGet("/exhibitions/{id:guid}", async (Guid id, AppDbContext db) => Results.Ok(new { exhibition = await db.Exhibitions.AsNoTracking().Where(e => e.Id == id).FirstOrDefaultAsync(), participants = await db.ExhibitionParticipants.AsNoTracking().Where(p => p.ExhibitionId == id).ToListAsync() }));
        // "invitations" fails the {id:guid} constraint, so it is not treated as an exhibition id.
        group.MapGet("/exhibitions/invitations", async (AppDbContext db) => Results.Ok(await db.ExhibitionInvitations.AsNoTracking().ToListAsync()));

        // Cash transactions are listed newest TxnDate first, and expense reports newest ReportDate
        // first, both without paging.
        group.MapGet("/cash-expense", async (AppDbContext db) => Results.Ok(await db.CashTransactions.AsNoTracking().OrderByDescending(t => t.TxnDate).ToListAsync()));
        group.MapGet("/cash-expense/reports", async (AppDbContext db) => Results.Ok(await db.ExpenseReports.AsNoTracking().OrderByDescending(r => r.ReportDate).ToListAsync()));
        // Expense items are keyed by ReportId and unordered. A missing report answers 404.
        group.MapGet("/cash-expense/reports/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var r = await db.ExpenseReports.AsNoTracking().Where(x => x.Id == id).FirstOrDefaultAsync();
            var it = await db.ExpenseItems.AsNoTracking().Where(x => x.ReportId == id).ToListAsync();
            return r is not null ? Results.Ok(new { report = r, items = it }) : Results.NotFound();
        });

        // Returning the builder allows the startup code to keep chaining mapping calls.
        return app;
    }
}
