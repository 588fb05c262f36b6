/*
 * Serves authorized HTTP endpoints under /v1 for price lists and payment terms, with every handler
 * limited to the caller's company and branch through DataScope. It also provides a helper that
 * fills an invoice's due date and line rates from those records. Create and update share one path:
 * copy the request onto the entity, normalize it through the rules class, clear the default flag
 * on sibling records if this one is default, then save. Reads use no-tracking queries. Updates and
 * deletes load tracked entities and answer NotFound both for missing ids and for records outside
 * the caller's books.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Commercial;
using LanreRen.Core.Masters;
using LanreRen.Core.Security;
using LanreRen.Infrastructure.Persistence;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Host.Endpoints;

public static class CatalogEndpoints
{
    public static void MapCatalog(this WebApplication app)
    {
        var group = app.MapGroup("/v1").RequireAuthorization();

        group.MapGet("/price-lists", async (LanreRenDbContext db, TenantContext tenant, CancellationToken ct) =>
        {
            // Items are included so each list is returned with its rates, ordered by Kind and then
            // by Code.
            var rows = await DataScope.ApplyBooks(db.PriceLists.AsNoTracking().Include(l => l.Items), tenant, l => l.CompanyId, l => l.BranchId)
                .OrderBy(l => l.Kind).ThenBy(l => l.Code).ToListAsync(ct);
            return Results.Ok(rows);
        });

        group.MapGet("/price-lists/rate", async (Guid productId, string? listId, string? kind,
            LanreRenDbContext db, TenantContext tenant, CancellationToken ct) =>
        {
            // Only lists with Status "Active" within the caller's books can supply a rate.
            var lists = DataScope.ApplyBooks(db.PriceLists.AsNoTracking().Include(l => l.Items)
                .Where(l => l.Status == "Active"), tenant, l => l.CompanyId, l => l.BranchId);
            PriceList? list = null;
            // The list is resolved in one of three ways: a listId that parses as a Guid matches by
            // Id, any other non-blank listId matches by Code, and no listId falls back to kind. A
            // Guid that matches nothing does not then try Code or kind.
            if (Guid.TryParse(listId, out var id))
            {
                list = await lists.FirstOrDefaultAsync(l => l.Id == id, ct);
            }
            else if (!string.IsNullOrWhiteSpace(listId))
            {
                list = await lists.FirstOrDefaultAsync(l => l.Code == listId, ct); // by list code
            }
            else
            {
                // Any kind other than a case-insensitive "Buying", including null, means
                // "Selling"; for example "buying" gives Buying and "retail" gives Selling. If no
                // list of that kind is default, the first one the database returns is used, with
                // no ordering applied.
                var wanted = string.Equals(kind, "Buying", StringComparison.OrdinalIgnoreCase) ? "Buying" : "Selling";
                list = await lists.FirstOrDefaultAsync(l => l.Kind == wanted && l.IsDefault, ct)
                       ?? await lists.FirstOrDefaultAsync(l => l.Kind == wanted, ct);
            }
            if (list is null)
            {
                // A missing list still answers 200, with a null rate and source "none", so callers
                // can tell "no list" apart from an error.
                return Results.Ok(new { productId, rate = (decimal?)null, source = "none" });
            }
            // RateFor returns a nullable rate, so a matched list can still yield rate null when
            // the product has no item in it.
            return Results.Ok(new { productId, priceListId = list.Id, priceListCode = list.Code,
                rate = PriceListRules.RateFor(list, productId), source = "price-list" });
        });

        group.MapGet("/price-lists/{id:guid}", async (Guid id, LanreRenDbContext db, TenantContext tenant, CancellationToken ct) =>
        {
            var list = await DataScope.ApplyBooks(db.PriceLists.AsNoTracking().Include(l => l.Items), tenant,
                    l => l.CompanyId, l => l.BranchId)
                .FirstOrDefaultAsync(l => l.Id == id, ct);
            return list is null ? Results.NotFound() : Results.Ok(list);
        });

        group.MapPost("/price-lists", async (PriceListRequest request, LanreRenDbContext db, TenantContext tenant, CancellationToken ct) =>
        {
            // Tenant and company are required, but BranchId is copied as is and may be null.
            if (!tenant.TenantId.HasValue || !tenant.CompanyId.HasValue) return Results.Unauthorized();
            var list = new PriceList
            {
                Id = Guid.NewGuid(), TenantId = tenant.TenantId.Value, CompanyId = tenant.CompanyId.Value, BranchId = tenant.BranchId
            };
            // Request values are applied before Normalize so the rules check them; a failure
            // returns 400 before anything touches the database.
            ApplyPriceList(list, request);
            var normalized = PriceListRules.Normalize(list);
            if (!normalized.IsSuccess) return Results.BadRequest(normalized.Error);
            // Sibling defaults are cleared by a direct database update that runs at once, ahead of
            // SaveChanges.
            await UnsetOtherDefaultListsAsync(db, list, ct);
            db.PriceLists.Add(list);
            foreach (var item in list.Items) db.PriceListItems.Add(item);
            await db.SaveChangesAsync(ct);
            return Results.Created($"/v1/price-lists/{list.Id}", list);
        });

        group.MapPatch("/price-lists/{id:guid}", async (Guid id, PriceListRequest request, LanreRenDbContext db, TenantContext tenant, CancellationToken ct) =>
        {
            // The list is loaded tracked and with Items, so ApplyPriceList can replace the loaded
            // items and SaveChanges persists the edits.
            var list = await db.PriceLists.Include(l => l.Items).FirstOrDefaultAsync(l => l.Id == id, ct);
            if (list is null || DataScope.OutsideBooks(list.CompanyId, list.BranchId, tenant)) return Results.NotFound();
            ApplyPriceList(list, request);
            var normalized = PriceListRules.Normalize(list);
            if (!normalized.IsSuccess) return Results.BadRequest(normalized.Error);
            await UnsetOtherDefaultListsAsync(db, list, ct);
            await db.SaveChangesAsync(ct);
            return Results.Ok(list);
        });

        group.MapDelete("/price-lists/{id:guid}", async (Guid id, LanreRenDbContext db, TenantContext tenant, CancellationToken ct) =>
        {
            var list = await db.PriceLists.FirstOrDefaultAsync(l => l.Id == id, ct);
            if (list is null || DataScope.OutsideBooks(list.CompanyId, list.BranchId, tenant)) return Results.NotFound();
            // The list is loaded without Items, so its items are removed by a bulk delete that
            // runs immediately, before SaveChanges removes the list.
            await db.PriceListItems.Where(i => i.PriceListId == id).ExecuteDeleteAsync(ct);
            db.PriceLists.Remove(list);
            await db.SaveChangesAsync(ct);
            return Results.NoContent();
        });

        // Terms are listed in order of DueDays, shortest first.
        group.MapGet("/payment-terms", async (LanreRenDbContext db, TenantContext tenant, CancellationToken ct) =>
        {
            var rows = await DataScope.ApplyBooks(db.PaymentTerms.AsNoTracking(), tenant, t => t.CompanyId, t => t.BranchId)
                .OrderBy(t => t.DueDays).ToListAsync(ct);
            return Results.Ok(rows);
        });

        group.MapPost("/payment-terms", async (PaymentTermRequest request, LanreRenDbContext db, TenantContext tenant, CancellationToken ct) =>
        {
            if (!tenant.TenantId.HasValue || !tenant.CompanyId.HasValue) return Results.Unauthorized();
            var term = new PaymentTerm
            {
                Id = Guid.NewGuid(), TenantId = tenant.TenantId.Value, CompanyId = tenant.CompanyId.Value, BranchId = tenant.BranchId
            };
            ApplyTerm(term, request);
            var normalized = PaymentTermRules.Normalize(term);
            if (!normalized.IsSuccess) return Results.BadRequest(normalized.Error);
            // Unlike price lists, which keep one default per Kind, a payment term stays the only
            // default across its whole company and branch.
            await UnsetOtherDefaultTermsAsync(db, term, ct);
            db.PaymentTerms.Add(term);
            await db.SaveChangesAsync(ct);
            return Results.Created($"/v1/payment-terms/{term.Id}", term);
        });

        group.MapPatch("/payment-terms/{id:guid}", async (Guid id, PaymentTermRequest request, LanreRenDbContext db, TenantContext tenant, CancellationToken ct) =>
        {
            var term = await db.PaymentTerms.FirstOrDefaultAsync(t => t.Id == id, ct);
            if (term is null || DataScope.OutsideBooks(term.CompanyId, term.BranchId, tenant)) return Results.NotFound();
            ApplyTerm(term, request);
            var normalized = PaymentTermRules.Normalize(term);
            if (!normalized.IsSuccess) return Results.BadRequest(normalized.Error);
            await UnsetOtherDefaultTermsAsync(db, term, ct);
            await db.SaveChangesAsync(ct);
            return Results.Ok(term);
        });

        group.MapDelete("/payment-terms/{id:guid}", async (Guid id, LanreRenDbContext db, TenantContext tenant, CancellationToken ct) =>
        {
            var term = await db.PaymentTerms.FirstOrDefaultAsync(t => t.Id == id, ct);
            if (term is null || DataScope.OutsideBooks(term.CompanyId, term.BranchId, tenant)) return Results.NotFound();
            db.PaymentTerms.Remove(term);
            await db.SaveChangesAsync(ct);
            return Results.NoContent();
        });
    }

    /// <summary>Fill an invoice's due date and line rates from the book's master data
    /// (payment-term due date, price-list rates).</summary>
    public static async Task ApplyInvoiceCatalogAsync(CommercialInvoice invoice, LanreRenDbContext db, CancellationToken ct)
    {
        // A term is looked up only when the invoice has no due date yet and names a term code. The
        // match is on the invoice's exact company and branch plus Active status, not on DataScope.
        if (!invoice.DueDate.HasValue && !string.IsNullOrWhiteSpace(invoice.PaymentTerms))
        {
            var term = await db.PaymentTerms.AsNoTracking()
                .FirstOrDefaultAsync(t => t.CompanyId == invoice.CompanyId && t.BranchId == invoice.BranchId
                                          && t.Code == invoice.PaymentTerms && t.Status == "Active", ct);
            if (term is not null)
            {
                invoice.DueDate = PaymentTermRules.DueDate(invoice.InvoiceDate, term.DueDays);
            }
        }
        // Whenever no active term matched, the due date falls back to 14 days after the invoice
        // date, for example day 1 giving day 15. An existing due date is never changed.
        invoice.DueDate ??= invoice.InvoiceDate.AddDays(14);

        // The due date is settled before this early return, so invoices without a price list still
        // get one.
        if (string.IsNullOrWhiteSpace(invoice.PriceList))
        {
            return;
        }
        var list = await db.PriceLists.AsNoTracking().Include(l => l.Items)
            .FirstOrDefaultAsync(l => l.CompanyId == invoice.CompanyId && l.BranchId == invoice.BranchId
                                      && l.Code == invoice.PriceList && l.Status == "Active", ct);
        if (list is null)
        {
            return;
        }
        foreach (var line in invoice.Lines)
        {
            // Only lines with a zero price are filled. A line priced 9.99 keeps it; a zero line
            // whose product has rate 12.50 becomes 12.50; a product with no rate stays at zero.
            if (line.UnitPrice != 0)
            {
                continue; // an explicit rate wins
            }
            var rate = PriceListRules.RateFor(list, line.ProductId);
            if (rate.HasValue)
            {
                line.UnitPrice = rate.Value;
            }
        }
    }

    /// <summary>
    /// Applies only when the saved list is default. It clears the flag on every other list sharing
    /// its company, branch and Kind, and skips the list itself by Id.
    /// </summary>
    private static async Task UnsetOtherDefaultListsAsync(LanreRenDbContext db, PriceList list, CancellationToken ct)
    {
        if (!list.IsDefault) return;
        await db.PriceLists.Where(l => l.Id != list.Id && l.CompanyId == list.CompanyId && l.BranchId == list.BranchId
                                       && l.Kind == list.Kind && l.IsDefault)
            .ExecuteUpdateAsync(s => s.SetProperty(l => l.IsDefault, false), ct);
    }

    /// <summary>
    /// Same as for price lists, but terms have no Kind, so the scope is just company and branch.
    /// </summary>
    private static async Task UnsetOtherDefaultTermsAsync(LanreRenDbContext db, PaymentTerm term, CancellationToken ct)
    {
        if (!term.IsDefault) return;
        await db.PaymentTerms.Where(t => t.Id != term.Id && t.CompanyId == term.CompanyId && t.BranchId == term.BranchId
                                         && t.IsDefault)
            .ExecuteUpdateAsync(s => s.SetProperty(t => t.IsDefault, false), ct);
    }

    /// <summary>
    /// Every field is overwritten from the request, so a PATCH acts as a full replacement. A null
    /// Items collection becomes empty, removing all existing items.
    /// </summary>
    private static void ApplyPriceList(PriceList list, PriceListRequest request)
    {
        list.Code = request.Code;
        list.Name = request.Name;
        list.Currency = request.Currency;
        list.Kind = request.Kind;
        list.IsDefault = request.IsDefault;
        list.Status = request.Status;
        list.Items.Clear();
        foreach (var item in request.Items ?? new List<PriceListItemRequest>())
        {
            // Items get fresh ids on each apply, so item ids change with every update.
            list.Items.Add(new PriceListItem { Id = Guid.NewGuid(), PriceListId = list.Id, ProductId = item.ProductId, Rate = item.Rate });
        }
    }

    /// <summary>
    /// Overwrites every term field from the request, as ApplyPriceList does, so omitted values
    /// replace the stored ones.
    /// </summary>
    private static void ApplyTerm(PaymentTerm term, PaymentTermRequest request)
    {
        term.Code = request.Code;
        term.Name = request.Name;
        term.DueDays = request.DueDays;
        term.IsDefault = request.IsDefault;
        term.Status = request.Status;
    }
}
