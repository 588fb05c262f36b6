/*
 * Seeds a fixed real-estate marketing demo for one company: a residential project, five apartment
 * and villa units stored as assets, two CRM leads, one opportunity and a two-period lease schedule
 * on one unit. It runs only for the real_estate industry code, and it stops early with a skip
 * result if RE- assets already exist for the company or if the company has no customer party. All
 * entities are added to the context and written by one SaveChangesAsync at the end, so every skip
 * path returns before anything is added or saved.
 */
using LanreRen.Core.Assets;
using LanreRen.Core.Crm;
using LanreRen.Core.Masters;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

/// <summary>
/// بذر تجريبي إضافي لقطاع العقار (عملاء محتملون وفرص + مشروع والتزام).
/// </summary>
public static class ActivityRealEstateMarketingDemoPack
{
    /// <summary>
    /// Only the already-seeded check reads this constant; the codes and numbers below spell out the
    /// same RE- prefix literally.
    /// </summary>
    public const string Prefix = "RE-";

    /// <summary>
    /// Returns an anonymous object describing the outcome, either a skip with a reason or the
    /// counts that were seeded; unlike the retail pack there is no force flag to reseed.
    /// </summary>
    public static async Task<object> EnsureAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        DateTimeOffset now,
        CancellationToken ct)
    {
        if (!string.Equals(request.IndustryCode, "real_estate", StringComparison.OrdinalIgnoreCase))
        {
            return new { skipped = true, reason = "not_real_estate" };
        }

        // The idempotency check looks only at asset codes, so leftover RE- leads or opportunities
        // with no units would not block a second run.
        if (await db.Assets.AnyAsync(a => a.CompanyId == request.CompanyId && a.Code.StartsWith(Prefix), ct))
        {
            return new { skipped = true, reason = "already_seeded" };
        }

        // The first customer found is needed because the converted lead and the opportunity both
        // point at its Id, and the lead also copies its Phone.
        var customer = await db.Parties.FirstOrDefaultAsync(p => p.CompanyId == request.CompanyId && p.IsCustomer, ct);
        if (customer is null)
        {
            return new { skipped = true, reason = "missing_customer" };
        }

        // Units link to this project through the string ProjectCode, not through the project Id.
        var project = new Project
        {
            Id = Guid.NewGuid(),
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            BranchId = request.BranchId,
            Code = "RE-PRJ-01",
            Name = "مجمع النخيل",
            Status = "Active",
            ProjectType = "Residential",
            ProgressPercent = 62m,
            ContractValue = 48_000_000m,
            SiteName = "6 أكتوبر",
            StartDate = now.AddMonths(-8),
            EndDate = now.AddMonths(10),
        };
        db.Projects.Add(project);

        // Ids are appended in the same order as the units array so that later index lookups map to
        // known unit codes.
        var unitIds = new List<Guid>();
        // Tuple order is code, name, status and original cost, read below as Item1 to Item4.
        var units = new[]
        {
            ("RE-U-101", "شقة 101 — 120م", "Available", 1_850_000m),
            ("RE-U-102", "شقة 102 — 145م", "Available", 2_100_000m),
            ("RE-U-201", "شقة 201 — 120م", "Reserved", 1_900_000m),
            ("RE-U-202", "شقة 202 — 165م", "UnderContract", 2_350_000m),
            ("RE-U-301", "فيلا 301 — 280م", "Sold", 4_800_000m),
        };
        foreach (var u in units)
        {
            var uid = Guid.NewGuid();
            unitIds.Add(uid);
            db.Assets.Add(new Asset
            {
                Id = uid,
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Code = u.Item1,
                Name = u.Item2,
                Status = u.Item3,
                Category = "RealEstateUnit",
                ProjectCode = project.Code,
                Location = "Building A",
                OriginalCost = u.Item4,
                AcquisitionDate = now.AddMonths(-6),
            });
        }

        // All three Ids are generated first because lead 2 and the opportunity reference each
        // other in both directions: the lead's ConvertedOpportunityId and the opportunity's
        // LeadId. Both are added in the same save.
        var leadId = Guid.NewGuid();
        var lead2 = Guid.NewGuid();
        var oppId = Guid.NewGuid();
        db.CrmLeads.AddRange(
            new CrmLead
            {
                Id = leadId,
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Number = "RE-LEAD-001",
                Title = "استفسار شقة 145م — برج B",
                Phone = "+201000000101",
                State = "Open",
                Notes = "زيارة معرض السبت",
                CreatedAt = now.AddDays(-3),
                UpdatedAt = now.AddDays(-2),
            },
            new CrmLead
            {
                Id = lead2,
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Number = "RE-LEAD-002",
                Title = "حجز مبدئي شقة 201",
                PartyId = customer.Id,
                Phone = customer.Phone,
                State = "Converted",
                ConvertedOpportunityId = oppId,
                CreatedAt = now.AddDays(-14),
                UpdatedAt = now.AddDays(-10),
            });

        // ExpectedAmount of 1,900,000 matches the cost given to unit RE-U-201, which this
        // opportunity reserves.
        db.CrmOpportunities.Add(new CrmOpportunity
        {
            Id = oppId,
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            BranchId = request.BranchId,
            Number = "RE-OPP-001",
            Title = "حجز وحدة RE-U-201",
            LeadId = lead2,
            PartyId = customer.Id,
            ExpectedAmount = 1_900_000m,
            Currency = "EGP",
            State = "Open",
            Notes = "دفعة حجز 50,000",
            CreatedAt = now.AddDays(-10),
            UpdatedAt = now.AddDays(-1),
        });

        // Index 3 is RE-U-202, the UnderContract unit; reordering the units array would move the
        // lease lines to another unit.
        var leaseAssetId = unitIds[3];
        // Period 1 falls 15 days before now and period 2 falls 12 days after. Both are left as
        // Scheduled, giving one overdue and one upcoming payment.
        db.AssetLeaseScheduleLines.AddRange(
            new AssetLeaseScheduleLine
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                AssetId = leaseAssetId,
                Period = 1,
                PaymentDate = now.AddDays(-15),
                Payment = 120_000m,
                Status = "Scheduled",
            },
            new AssetLeaseScheduleLine
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                AssetId = leaseAssetId,
                Period = 2,
                PaymentDate = now.AddDays(12),
                Payment = 120_000m,
                Status = "Scheduled",
            });

        await db.SaveChangesAsync(ct);
        // units is taken from the array length, which is 5; the lead and opportunity counts are
        // fixed literals.
        return new
        {
            seeded = 1,
            units = units.Length,
            leads = 2,
            opportunities = 1,
        };
    }
}
